using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using CyreNor;

public class SimpleCustomisationManager : MonoBehaviour
{
    /// <summary>
    /// When true, applies randomized wear pattern offset and intensity to the aircraft.
    /// </summary>
    public bool UseRandomWear = true;

    /// <summary>
    /// Defines the distribution pattern type for a camo texture axis.
    /// </summary>
    public enum CamoType
    {
        Cells,
        Patches,
        Blobs
    }

    /// <summary>
    /// Axis selection for single-direction camouflage mode.
    /// Used when UseSingleDirection is enabled.
    /// </summary>
    public enum SingleDirection
    {
        /// <summary>
        /// Use X axis for pattern lookup.
        /// </summary>
        UseX,
        /// <summary>
        /// Use Y axis for pattern lookup.
        /// </summary>
        UseY,
        /// <summary>
        /// Use Z axis for pattern lookup.
        /// </summary>
        UseZ
    }

    private List<Renderer> rends;

    /// <summary>
    /// Reference to the customisation UI. Live update is turned off while it is missing.
    /// </summary>
    public CustomisationUI customisationUI;

    /// <summary>
    /// Root GameObject containing all aircraft renderers to customize.
    /// </summary>
    public GameObject rootAircraftGob;

    /// <summary>
    /// When true, the camouflage properties are reapplied to all renderers every frame.
    /// </summary>
    public bool useLiveUpdate;

    // CAMO PROPERTIES //////////////////////////////////////////////////////

    /// <summary>
    /// Enable or disable custom three-axis camouflage system.
    /// </summary>
    public bool useCustomCamo;

    /// <summary>
    /// Color paint slot 1.
    /// </summary>
    [Header("Custom Camo")]
    public Color CustomColor01;

    /// <summary>
    /// Color paint slot 2.
    /// </summary>
    public Color CustomColor02;

    /// <summary>
    /// Color paint slot 3.
    /// </summary>
    public Color CustomColor03;

    /// <summary>
    /// Color paint slot 4.
    /// </summary>
    public Color CustomColor04;

    /// <summary>
    /// Color paint slot 5.
    /// </summary>
    public Color CustomColor05;

    /// <summary>
    /// Pattern blending sharpness between color regions.
    /// </summary>
    [Range(0.1f, 5)]
    public float BlendSharpness = 0.1f;

    /// <summary>
    /// X-axis pattern offset.
    /// </summary>
    public Vector2 CamoOffsetX;

    /// <summary>
    /// Y-axis pattern offset.
    /// </summary>
    public Vector2 CamoOffsetY;

    /// <summary>
    /// Z-axis pattern offset.
    /// </summary>
    public Vector2 CamoOffsetZ;

    /// <summary>
    /// Scale of the camouflage pattern per axis.
    /// </summary>
    public Vector3 CamoScale;

    /// <summary>
    /// Pattern rotation angle per axis.
    /// </summary>
    public Vector3 CamoAngle;

    /// <summary>
    /// Noise scale per axis.
    /// </summary>
    public Vector3 CamoNoiseScale;

    /// <summary>
    /// Noise blur amount per axis.
    /// </summary>
    public Vector3 CamoNoiseBlur;

    /// <summary>
    /// Pattern distribution type for X-axis camouflage layer.
    /// </summary>
    public CamoType camoTypeX;

    /// <summary>
    /// Pattern distribution type for Y-axis camouflage layer.
    /// </summary>
    public CamoType camoTypeY;

    /// <summary>
    /// Pattern distribution type for Z-axis camouflage layer.
    /// </summary>
    public CamoType camoTypeZ;

    /// <summary>
    /// Enable projection mode: use only one axis pattern instead of blending all three.
    /// When true, only SingleDirectionToUse pattern is applied across entire aircraft.
    /// </summary>
    public bool UseSingleDirection;

    /// <summary>
    /// Selects which axis pattern to use when UseSingleDirection is enabled.
    /// </summary>
    public SingleDirection SingleDirectionToUse;

    // WEAR ///////////////////////////////////////////////////////////////////

    /// <summary>
    /// Minimum wear reveal level.
    /// </summary>
    [Header("Random Wear")]
    public float WearRendRevealMin;

    /// <summary>
    /// Maximum wear reveal level.
    /// </summary>
    public float WearRendRevealMax;

    /// <summary>
    /// Minimum horizontal offset for wear pattern random placement.
    /// </summary>
    public float WearOffestXMin;

    /// <summary>
    /// Maximum horizontal offset for wear pattern random placement.
    /// </summary>
    public float WearOffestXMax;

    /// <summary>
    /// Minimum vertical offset for wear pattern random placement.
    /// </summary>
    public float WearOffestYMin;

    /// <summary>
    /// Maximum vertical offset for wear pattern random placement.
    /// </summary>
    public float WearOffestYMax;

    // AIRCRAFT TYPE ///////////////////////////////////////////////////////////

    /// <summary>
    /// Aircraft type. The GameObject is named after it.
    /// </summary>
    [Header("Aircraft type")]
    public AirframeType airframeType;

    /// <summary>
    /// Transform reference to the aircraft fuselage.
    /// </summary>
    public Transform fuselage;

    private void Awake()
    {
        //get all renderers
        rends = rootAircraftGob.transform.GetComponentsInChildren<Renderer>().ToList();
        // Renames the whole GameObject to the airframe enum name, e.g. a value Foo gives an object
        // named "Foo".
        name = airframeType.ToString();

        //get a random wear offset
        float XOffset = Random.Range(WearOffestXMin, WearOffestXMax);
        float YOffset = Random.Range(WearOffestYMin, WearOffestYMax);
        float wearLevel = Random.Range(WearRendRevealMin, WearRendRevealMax);

        //loop through all renderers
        for (int i = 0; i < rends.Count; i++)
        {
            //Create unique instance of material
            Material m = rends[i].material = Instantiate(rends[i].material);
            //if using customisation
            if (useCustomCamo)
            {
                //set custo camo properties of material
                SetMaterialProperties(rends[i], m);
            }
            //If render using random wear
            if (UseRandomWear)
            {
                //Set random wear on material
                SetRandomWear(m, XOffset, YOffset, wearLevel);
            }
        }
    }

    private void Update()
    {
        // Unity's null check also treats a destroyed UI as missing, so live update shuts off and
        // stays off until set again.
        if (!customisationUI)
            useLiveUpdate = false;

        if (useLiveUpdate)
            UpdateRends();
    }

    /// <summary>
    /// Reapplies all camouflage parameters to every renderer.
    /// </summary>
    public void UpdateRends()
    {
        //Safety - ensure renderer list exists
        if (rends == null)
        {
            // Rebuilds the list only from direct children of the root, unlike Awake, which
            // collects renderers at any depth.
            rends = new List<Renderer>();

            //scan all child transforms of aircraft root
            for (int i = 0; i < rootAircraftGob.transform.childCount; i++)
            {
                Renderer r;
                rootAircraftGob.transform.GetChild(i).TryGetComponent(out r);
                //add to list if not null
                if (r != null)
                {
                    rends.Add(r);
                }
            }
        }

        //loop through all renderers in list
        for (int i = 0; i < rends.Count; i++)
        {
            //if not destroyed
            if (rends[i] != null)
            {
                //set camo properties of material
                SetMaterialProperties(rends[i], rends[i].material);
            }
            else
            {
                //cleanup any destroyed renderers from list
                rends.RemoveAt(i);
                // Steps back so the element moved into the removed slot is not skipped.
                i--;
            }
        }
    }

    /// <summary>
    /// Loads a CamoData object and assigns its values to this script.
    /// </summary>
    /// <param name="camoData">The CamoData object to load from</param>
    public void LoadCustomPreset(CamoData camoData)
    {
        // Switched off so Update does not apply a half-loaded preset if this is called partway
        // through.
        useLiveUpdate = false;
        // Camo properties
        useCustomCamo = camoData.UseCustomCamo;
        CustomColor01 = camoData.CustomColor01;
        CustomColor02 = camoData.CustomColor02;
        CustomColor03 = camoData.CustomColor03;
        CustomColor04 = camoData.CustomColor04;
        CustomColor05 = camoData.CustomColor05;
        CamoOffsetX = camoData.CamoOffsetX;
        CamoOffsetY = camoData.CamoOffsetY;
        CamoOffsetZ = camoData.CamoOffsetZ;
        CamoScale = camoData.CamoScale;
        CamoAngle = camoData.CamoAngle;
        CamoNoiseScale = camoData.CamoNoiseScale;
        CamoNoiseBlur = camoData.CamoNoiseBlur;
        camoTypeX = camoData.camoTypeX;
        camoTypeY = camoData.camoTypeY;
        camoTypeZ = camoData.camoTypeZ;
        UseSingleDirection = camoData.UseSingleDirection;
        SingleDirectionToUse = camoData.SingleDirectionToUse;
        BlendSharpness = camoData.BlendSharpness;

        // Pushes the new values at once, then live update takes over.
        UpdateRends();
        useLiveUpdate = true;

    }

    /// <summary>
    /// Apply all camouflage parameters to a single renderer's material.
    /// </summary>
    /// <param name="rend">Target renderer</param>
    /// <param name="mat">Target material (assigned to renderer)</param>
    public void SetMaterialProperties(Renderer rend, Material mat)
    {
        //Assign material to renderer
        rend.material = mat;

        //camo toggle
        mat.SetInt("_UseCustomCamo", useCustomCamo ? 1 : 0);

        //color palette
        mat.SetColor("_Color01", CustomColor01);
        mat.SetColor("_Color02", CustomColor02);
        mat.SetColor("_Color03", CustomColor03);
        mat.SetColor("_Color04", CustomColor04);
        mat.SetColor("_Color05", CustomColor05);

        //blending
        mat.SetFloat("_BlendSharpness", BlendSharpness);

        //pattern offsets
        mat.SetVector("_CamoOffsetX", CamoOffsetX);
        mat.SetVector("_CamoOffsetY", CamoOffsetY);
        mat.SetVector("_CamoOffsetZ", CamoOffsetZ);

        //pattern scale & rotation
        mat.SetVector("_CamoScale", new Vector3(CamoScale.x, CamoScale.y, CamoScale.z));
        mat.SetVector("_CamoAngle", new Vector3(CamoAngle.x, CamoAngle.y, CamoAngle.z));

        //noise amounts
        mat.SetVector("_CamoNoiseScale", new Vector3(CamoNoiseScale.x, CamoNoiseScale.y, CamoNoiseScale.z));
        mat.SetVector("_CamoNoiseBlur", new Vector3(CamoNoiseBlur.x, CamoNoiseBlur.y, CamoNoiseBlur.z));

        // axes pattern types
        mat.SetInt("_CustomCamoTypeXIndex", (int)camoTypeX);
        mat.SetInt("_CustomCamoTypeYIndex", (int)camoTypeY);
        mat.SetInt("_CustomCamoTypeZIndex", (int)camoTypeZ);

        //direction mode
        mat.SetInt("_UseSingleDirection", UseSingleDirection ? 1 : 0);
        // UseX 0, UseY 1, UseZ 2; these indices are tied to the enum order in the same way.
        mat.SetInt("_SingleDirectionIndex", (int)SingleDirectionToUse);
    }

    /// <summary>
    /// Sets random wear values to a material.
    /// </summary>
    /// <param name="mat">Material</param>
    /// <param name="XOffset">Offset of noise to sample from in x</param>
    /// <param name="YOffset">Offset of noise img to sample from in y</param>
    /// <param name="wearLevel">Level of wear</param>
    public void SetRandomWear(Material mat, float XOffset, float YOffset, float wearLevel)
    {
        mat.SetFloat("_WearReveal", wearLevel);
        mat.SetVector("_WearNoiseOffset", new Vector3(XOffset, YOffset, 0));
    }

    /// <summary>
    /// Applies the given wear noise offset and wear level to all renderers.
    /// </summary>
    public void SetWear(Vector2 offset, float wearLevel)
    {
        // Relies on rends from Awake or UpdateRends; if neither has run yet, rends is null and
        // this throws.
        for (int i = 0; i < rends.Count; i++)
        {
            //set wear values on material
            rends[i].material.SetFloat("_WearReveal", wearLevel);
            // z and w are set to zero, which matches the offsets SetRandomWear writes.
            rends[i].material.SetVector("_WearNoiseOffset", offset);
        }
    }
}
