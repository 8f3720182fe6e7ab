/*
 * Holds inspector-assigned references to the Shapes and TextMeshPro pieces that make up an
 * aircraft silhouette, its badge, and its speed and altitude arrows; it has no behaviour.
 */
using TMPro;
using UnityEngine;
using Shapes;

using DG.Tweening;

namespace CyreNor
{
    public class AircraftSilhouette : MonoBehaviour
    {
        public Polygon FilledPolygon;
        public Polyline Outline;
        public Disc Ring;
        public Shapes.Line Heightstick;
        public TextMeshPro PhysStateText;
        public Rectangle BadgeRectangle;
        public TextMeshPro BadgeText;

        public Polygon SpeedArrowPolygon;

        public Polygon AltitudeArrowPolygon;
    }
}
