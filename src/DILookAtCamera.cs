/*
 * Turns this object to face the main camera every frame. In LateUpdate it also writes the world
 * position of every plane in Airspace into each listed renderer's property block, as vectors named
 * _Pos0, _Pos1 and so on. Awake caches Camera.main, so a main camera must exist when this
 * component wakes.
 */
using CyreNor;
using System.Collections.Generic;
using UnityEngine;

public class DILookAtCamera : MonoBehaviour
{
    Transform cam;
    Transform _transform;

    public Aircraft parentAircraft;
    public List<Renderer> rends;
    
    public int isDead;

    private MaterialPropertyBlock materialProperty;

    private void Awake()
    {
        cam = Camera.main.transform;
        _transform = transform;
        materialProperty = new MaterialPropertyBlock();
    }

    // Update is called once per frame
    void Update()
    {
        _transform.LookAt(cam);
    }

    private void LateUpdate()
    {
        // With no parent aircraft assigned, nothing is written to the renderers.
        if (!parentAircraft) return;

        foreach (var rend in rends)
        {
            //at least one enemy
            if (Airspace.AllPlanes().Count > 0)
            {
                rend.GetPropertyBlock(materialProperty);

                for (int i = 0; i < Airspace.AllPlanes().Count; i++)
                {
                    // The index follows the order of Airspace.AllPlanes(), so with three planes
                    // the names are _Pos0 to _Pos2.
                    string centrePos = string.Format("_Pos{0}", i);
                    materialProperty.SetVector(centrePos, Airspace.AllPlanes()[i].transform.position);
                }

                rend.SetPropertyBlock(materialProperty);
            }
        }
    }
}
