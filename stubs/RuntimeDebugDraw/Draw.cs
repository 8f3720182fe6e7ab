// Stand-in for the RuntimeDebugDraw asset's Draw helper (debug lines in a built game): draws nothing.
using UnityEngine;

namespace RuntimeDebugDraw
{
    public static class Draw
    {
        public static void DrawLine(Vector3 a, Vector3 b, Color color)
        {
        }

        public static void DrawSquare(Vector3 center, float size, Quaternion rotation, Color color)
        {
        }

        public static void DrawCross(Vector3 center, float size, Quaternion rotation, Color color)
        {
        }
    }
}
