// Stand-in for the Shapes vector-drawing asset's PolylinePath and PolygonPath: point lists handed to Draw;
// disposing empties them.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Shapes
{
    public class PolylinePath : IDisposable
    {
        public List<Vector3> Points { get; } = new List<Vector3>();

        public void AddPoint(Vector3 point)
        {
            Points.Add(point);
        }

        public void Dispose()
        {
            Points.Clear();
        }
    }

    public class PolygonPath : IDisposable
    {
        public List<Vector2> Points { get; } = new List<Vector2>();

        public void AddPoint(Vector2 point)
        {
            Points.Add(point);
        }

        public void Dispose()
        {
            Points.Clear();
        }
    }
}
