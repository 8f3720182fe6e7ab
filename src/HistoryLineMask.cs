/*
 * Drives a trail material's shader inputs. Start sets the distance parameters once and records
 * each plane's HistoryLineFrontTransform. Each LateUpdate then sends the front and back transform
 * positions, the first and last trail points, and one _PosN vector per recorded plane. The trail
 * points come from the ribbon renderer if one is assigned, and otherwise from the line renderer.
 */
using CyreNor;
using System.Collections.Generic;
using UnityEngine;

public class HistoryLineMask : MonoBehaviour
{
    [SerializeField]
    private LineRenderer lineRenderer;
    public LineRenderer LineRenderer { get => lineRenderer; }
    [SerializeField]
    private Renderer _renderer;
    [SerializeField] private RibbonRenderer _ribbonRenderer;

    public Transform frontTransform;
    public Transform backTransform;

    public float distanceMultiplier = 0.2f;
    public float distanceAdd = -2.5f;

    /// <summary>
    /// This list is filled only once, in Start, so planes that join Airspace later get no _Pos
    /// slot.
    /// </summary>
    private List<Transform> lineMaskCentres;

    private MaterialPropertyBlock materialProperty;

    private void Start()
    {
        // Accessing .material here creates a per-renderer material instance, so these values
        // affect only this trail.
        _renderer.material.SetFloat("_DistanceMultiplier", distanceMultiplier);
        _renderer.material.SetFloat("_DistanceAdd", distanceAdd);

        lineMaskCentres = new List<Transform>();
        for (int i = 0; i < Airspace.AllPlanes().Count; i++)
        {
            lineMaskCentres.Add(Airspace.AllPlanes()[i].HistoryLineFrontTransform);
        }

        materialProperty = new MaterialPropertyBlock();
    }

    private void LateUpdate()
    {
        _renderer.material.SetVector("_FrontTransform", frontTransform.position);
        _renderer.material.SetVector("_BackTransform", backTransform.position);

        // Rebuilt every frame so that moving planes are tracked at their current positions.
        List<Vector4> postions = new List<Vector4>();
        for (int i = 0; i < lineMaskCentres.Count; i++)
        {
            postions.Add(lineMaskCentres[i].position);
        }

        //'hasEnemies' flag
        if (postions.Count > 0)
        {
                // Reads the existing block first, so values already set on the renderer survive
                // when the _Pos entries are added.
                _renderer.GetPropertyBlock(materialProperty);

                for (int i = 0; i < postions.Count; i++)
                {
                    string centrePos = string.Format("_Pos{0}", i);
                    materialProperty.SetVector(centrePos, postions[i]);
                }

                // For example, a trail with 10 points sends point 0 as _StartPos and point 9 as
                // _EndPos. An empty trail leaves both values as they were.
                if (PositionCount() > 0)
                {
                    _renderer.material.SetVector("_StartPos", GetPosition(0));
                    _renderer.material.SetVector("_EndPos", GetPosition(PositionCount()-1));
                }


                _renderer.SetPropertyBlock(materialProperty);
        }
    }

    /// <summary>
    /// If both renderers are assigned, the ribbon renderer takes priority. With neither assigned,
    /// the count is 0.
    /// </summary>
    private int PositionCount()
    {
        if (_ribbonRenderer != null)
            return _ribbonRenderer.positionCount;
        else if (lineRenderer != null)
            return lineRenderer.positionCount;
        else
            return 0;
    }

    private Vector3 GetPosition(int position)
    {
        // An index at or beyond the count returns Vector3.zero instead of reading past the end.
        if (position < PositionCount())
        {
            if (_ribbonRenderer != null)
                return _ribbonRenderer.GetPosition(position);
            else if (lineRenderer != null)
                return lineRenderer.GetPosition(position);
        }

        return Vector3.zero;
    }
}
