/*
 * Spins a grid of airplane silhouettes and rings drawn in immediate mode with the Shapes library,
 * and spins its child transforms at the same rate. Start copies the silhouette polygon into a
 * closed polyline path, Update rotates every child, and DrawShapes issues one draw command per
 * camera covering RowCount by ColumnCount cells. Flags pick which shapes are drawn and whether
 * draws are grouped by shape type.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using Shapes;

public class ShapesMonster : ImmediateModeShapeDrawer
{
    public Polygon AirplaneSilhouette;
    protected PolygonPath AirplaneSilhouettePath = new PolygonPath();
    protected PolylinePath AirplaneSilhouetteLinePath = new PolylinePath();

    public Transform FirstDrawTransform;
    public float RotationSpeed = 10f;

    public int RowCount;
    public int ColumnCount;

    public float DrawScale;

    public float DrawInterval;

    public bool Optimize;
    public bool DrawFilledPolyOverride;
    public bool DrawPolylineOverride;
    public bool DrawRingOverride;

    public CameraEvent cameraEvent;

    public List<Transform> ChildShapes = new List<Transform>();

    private void Start()
    {
        // Every point is added to both paths, so the polygon path and the polyline path hold the
        // same outline.
        foreach (Vector2 point in AirplaneSilhouette.points)
        {
            AirplaneSilhouettePath.AddPoint(point);
            AirplaneSilhouetteLinePath.AddPoint(point);
        }

        ChildShapes.Clear();

        // GetComponentsInChildren includes this object's own transform, so it is removed to leave
        // only the children to rotate.
        ChildShapes.AddRange(GetComponentsInChildren<Transform>());
        ChildShapes.Remove(transform);
    }

    private void Update()
    {
        // The angle grows with time: at 3 seconds and a speed of 10, the children turn 30 degrees
        // about X combined with 30 degrees about Y.
        Quaternion rotation = Quaternion.AngleAxis(Time.time * RotationSpeed, Vector3.right) *
                              Quaternion.AngleAxis(Time.time * RotationSpeed, Vector3.up);

        for (int i = 0; i < ChildShapes.Count; i++)
        {
            ChildShapes[i].localRotation = rotation;
        }
    }

    public override void DrawShapes(Camera cam)
    {
        using (Draw.Command(cam, cameraEvent))
        {
            // Clearing the matrix and the draw states first keeps settings from earlier draws out
            // of this command.
            Draw.ResetMatrix();
            Draw.ResetAllDrawStates();
            Draw.BlendMode = ShapesBlendMode.Opaque;

            Vector3 FirstDrawPosition = FirstDrawTransform.position;
            Vector3 DrawPosition = FirstDrawPosition + Vector3.zero;

            Quaternion rotation = Quaternion.AngleAxis(Time.time * RotationSpeed, Vector3.right) *
                                  Quaternion.AngleAxis(Time.time * RotationSpeed, Vector3.up);
            Vector3 scale = new Vector3(DrawScale, DrawScale, DrawScale);

            if (Optimize)
            {
                for (int i = 0; i < RowCount; i++)
                {
                    for (int j = 0; j < ColumnCount; j++)
                    {
                        // Cell (i, j) sits j intervals to the right of and i intervals below the
                        // first position; with an interval of 2, cell (1, 3) is offset by (6, -2,
                        // 0).
                        DrawPosition = FirstDrawPosition + Vector3.right * (DrawInterval * j) +
                                       Vector3.down * (DrawInterval * i);
                        Draw.Matrix = Matrix4x4.TRS(DrawPosition, rotation, scale);
                    }
                }


                // Polylines for all cells are drawn before any ring, which groups draws of one
                // shape type together.
                for (int i = 0; i < RowCount; i++)
                {
                    for (int j = 0; j < ColumnCount; j++)
                    {
                        DrawPosition = FirstDrawPosition + Vector3.right * (DrawInterval * j) +
                                       Vector3.down * (DrawInterval * i);
                        Draw.Matrix = Matrix4x4.TRS(DrawPosition, rotation, scale);
                        if (DrawPolylineOverride)
                        {
                            Draw.Polyline(AirplaneSilhouetteLinePath, true);
                        }
                    }
                }

                for (int i = 0; i < RowCount; i++)
                {
                    for (int j = 0; j < ColumnCount; j++)
                    {
                        DrawPosition = FirstDrawPosition + Vector3.right * (DrawInterval * j) +
                                       Vector3.down * (DrawInterval * i);

                        if (DrawRingOverride)
                        {
                            // The ring takes its position and rotation directly, so the matrix is
                            // reset to stop the cell transform from applying twice; its radius is
                            // DrawScale and its thickness a fifth of that.
                            Draw.ResetMatrix();
                            Draw.Ring(DrawPosition, rotation, DrawScale, DrawScale * 0.2f, Color.white);
                        }
                    }
                }
            }
            else
            {
                // Ungrouped path: each cell draws its polyline and then its ring before moving on,
                // and the matrix is set again for every cell.
                for (int i = 0; i < RowCount; i++)
                {
                    for (int j = 0; j < ColumnCount; j++)
                    {
                        DrawPosition = FirstDrawPosition + Vector3.right * (DrawInterval * j) +
                                       Vector3.down * (DrawInterval * i);
                        Draw.Matrix = Matrix4x4.TRS(DrawPosition, rotation, scale);

                        if (DrawPolylineOverride)
                        {
                            Draw.Polyline(AirplaneSilhouetteLinePath, true);
                        }

                        if (DrawRingOverride)
                        {
                            Draw.ResetMatrix();
                            Draw.Ring(DrawPosition, rotation, DrawScale, DrawScale * 0.2f, Color.white);
                        }
                    }
                }
            }
        }
    }
}
