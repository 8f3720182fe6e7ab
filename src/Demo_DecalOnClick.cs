/*
 * Places decal objects on aircraft. A double press of player action 21 casts a ray from the mouse
 * and spawns a random decal material on the hit aircraft's fuselage, and a double press of action
 * 0 destroys every decal spawned so far. A second CreateDecal overload rebuilds a decal from a
 * stored pose and material index on a customisation model. Decals from both overloads go into one
 * list so they can be cleared together.
 */
using System.Collections.Generic;
using UnityEngine;
using CyreNor;

public class Demo_DecalOnClick : MonoBehaviour
{
    /// <summary>
    /// Filled by both CreateDecal overloads and emptied by ClearDecals.
    /// </summary>
    List<GameObject> _spawnedDecals = new List<GameObject>();

    public List<Material> DecalMats;
    public GameObject DecalPrefab;
    public LayerMask layerToHit;

    // Update is called once per frame
    void Update()
    {
        if (BrInput.Player.GetButtonDoublePressUp(21))
        {
            TryDecal();
        }

        if (BrInput.Player.GetButtonDoublePressUp(0))
        {
            ClearDecals();
        }
    }

    private void ClearDecals()
    {
        foreach (var d in _spawnedDecals)
        {
            Destroy(d);
        }

        _spawnedDecals.Clear();
    }

    private void TryDecal()
    {
        RaycastHit hit = new RaycastHit();

        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        // Only the first five hits are stored; unused slots keep default values with a null
        // rigidbody and are skipped.
        RaycastHit[] castHits = new RaycastHit[5];
        Physics.RaycastNonAlloc(ray, castHits, Mathf.Infinity, layerToHit);

        for (int i = 0; i < castHits.Length; i++)
        {
            // When several hits have rigidbodies, the last one in the array is used.
            if (castHits[i].rigidbody != null)
            {
                hit = castHits[i];
            }
        }

        if (hit.transform != null)
        {
            // The Aircraft component is looked up on the hit collider's parent, not on the
            // collider itself.
            Aircraft _aircraft = hit.transform.parent.GetComponent<Aircraft>();

            if (_aircraft != null)
            {
                GameObject decal = CreateDecal(hit, _aircraft, ray);
                var SD = decal.GetComponent<MeshDecal>();
                SD.enabled = true;
                _aircraft = null;
            }
        }
        else
        {
            return;
        }
    }

    void SetDecalMat(GameObject _decal, Aircraft _aircraft)
    {
        var SD = _decal.GetComponent<MeshDecal>();
        SD.targetMesh = _aircraft.fuselageRenderer.transform;

        // The int overload of Random.Range excludes the maximum, so x runs from 0 to Count-1.
        var x = UnityEngine.Random.Range(0, DecalMats.Count);
        SD.material = DecalMats[x];
    }
    void SetDecalMat(GameObject _decal, SimpleCustomisationManager _aircraft, int decalIndex)
    {
        var SD = _decal.GetComponent<MeshDecal>();
        SD.targetMesh = _aircraft.fuselage;

        SD.material = DecalMats[decalIndex];
    }

    void SaveDecal(SquadronAircraftData data, GameObject decal, int index)
    {
        // Appends the decal's pose relative to its parent, then writes all squadrons to disk.
        data.livery.AddDecal(decal.transform.localPosition, decal.transform.localEulerAngles,index);
        DataManager.SaveSquadronsToDisk(PersistentSingleton<SquadronManager>.Instance.Squadrons);
    }

    GameObject CreateDecal(RaycastHit hit, Aircraft _aircraft, Ray ray)
    {
        // The decal is placed at the hit point facing along the ray; when the parent is assigned
        // afterwards, Unity keeps that world pose.
        GameObject decal = Instantiate(DecalPrefab, hit.point, Quaternion.LookRotation(ray.direction));

        SetDecalMat(decal, _aircraft);

        _spawnedDecals.Add(decal);

        decal.transform.parent = _aircraft.fuselageRenderer.transform;
        return decal;
    }
    public GameObject CreateDecal(Vector3 position, SimpleCustomisationManager _aircraft, Vector3 rotationEulerAngles, int decalIndex, bool isLocal)
    {
        GameObject decal = Instantiate(DecalPrefab);

        SetDecalMat(decal, _aircraft, decalIndex);

        // Local mode parents first, so the values are relative to the fuselage. Otherwise the
        // values are set while the decal is unparented, so they act as world values, and assigning
        // the parent afterwards keeps that world pose.
        if(isLocal)
        {
            decal.transform.parent = _aircraft.fuselage.transform;
            decal.transform.localPosition = position;
            decal.transform.localEulerAngles = rotationEulerAngles;
        }
        else
        {
            decal.transform.localPosition = position;
            decal.transform.localEulerAngles = rotationEulerAngles;
            decal.transform.parent = _aircraft.fuselage.transform;
        }

        _spawnedDecals.Add(decal);

        var decalscrpt = decal.GetComponent<MeshDecal>();
        decalscrpt.enabled = true;

        return decal;
    }
}
