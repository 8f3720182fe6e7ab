/*
 * Renders an aircraft's identity markings into a texture. A build method creates a copy of the
 * RTCam prefab, fills its TextMeshPro children with the serial number, squadron, section and pilot
 * name for the port and starboard sides, and points the camera at a new 2048×2048 render texture.
 * A handler registered on Camera.onPostRender waits for that camera to finish rendering, copies
 * the pixels into a Texture2D, and sets it as _IDPanel on the first material of rend. The in-game
 * path also copies that material's properties onto the debris renderers and destroys the camera
 * after five seconds. The menu path registers its handler only once and destroys the camera
 * immediately.
 */
using UnityEngine;
using CyreNor;
using TMPro;

public class IDPanelGenerator : MonoBehaviour
{
    public GameObject RTCam;

    public Renderer rend;

    public int codeLength = 5;

    public Aircraft aircraft;

    private TextMeshProUGUI _Port_ACidText;
    private TextMeshProUGUI _Port_SQidText;
    private TextMeshProUGUI _Port_SQidMarkText;

    private TextMeshProUGUI _Starboard_ACidText;
    private TextMeshProUGUI _Starboard_SQidText;
    private TextMeshProUGUI _Starboard_SQidMarkText;

    private TextMeshProUGUI _Port_PilotNameText;
    private TextMeshProUGUI _Starboard_PilotNameText;

    private RenderTexture _rt;
    private GameObject _camGob;
    private Camera _cam;
    private Texture2D _idTex;

    public void BuildIDTexture()
    {
        // Removes the camera left by any earlier build, so repeated calls do not pile up render
        // cameras.
        if(_camGob != null)
            Destroy(_camGob);

        // Setup Camera
        _camGob = Instantiate(RTCam, new Vector3(0, -500, 0), Quaternion.identity);
        _cam = _camGob.GetComponent<Camera>();

        string serialID = aircraft.info.aircraftSerialNo;
        string squadronID = aircraft.info.squadronID;
        string sectionID = aircraft.info.sectionID;
        string pilotName = aircraft._pilot.Name;

        // The prefab needs at least eight TextMeshProUGUI children, taken in hierarchy order. With
        // fewer, the indexing below throws.
        TextMeshProUGUI[] children = _camGob.gameObject.GetComponentsInChildren<TextMeshProUGUI>();

        _Port_ACidText = children[0];
        _Port_SQidText = children[1];
        _Port_SQidMarkText = children[2];

        _Starboard_ACidText = children[3];
        _Starboard_SQidText = children[4];
        _Starboard_SQidMarkText = children[5];

        _Port_PilotNameText = children[6];
        _Starboard_PilotNameText = children[7];

        _Port_ACidText.text = serialID;
        // Formatting with {0} yields the same text as the value itself, except that null becomes
        // an empty string.
        _Port_SQidText.text = string.Format("{0}", squadronID);
        _Port_SQidMarkText.text = string.Format("{0}", sectionID);

        _Starboard_ACidText.text = serialID;
        _Starboard_SQidText.text = string.Format("{0}", squadronID);
        _Starboard_SQidMarkText.text = string.Format("{0}", sectionID);

        _Port_PilotNameText.text = pilotName;
        _Starboard_PilotNameText.text = pilotName;

        // initialise RT
        if(_rt != null)
        {
            // Frees the old texture's GPU memory before replacing it, so each rebuild does not
            // leak a 2048×2048 target.
            _rt.Release();
            Destroy(_rt);
        }
        _rt = new RenderTexture(2048, 2048, 16, RenderTextureFormat.ARGB32);
        _rt.Create();

        // set camera to render rt, capture PostRender and read from it.
        _cam.targetTexture = _rt;
        // PostRender removes itself after the first frame that matches _cam, so this subscription
        // lasts for a single capture.
        Camera.onPostRender += PostRender;
    }

    /// <summary>
    /// Ensures PostRenderMenu is added to Camera.onPostRender only once, however many times the
    /// menu build is called. It then stays subscribed for later menu builds.
    /// </summary>
    bool initialisedOnMenu = false;
    public void BuildIDTextureFromMenuData(string serialID, string squadronID, string sectionID, string pilotName)
    {
        if(_camGob != null)
            Destroy(_camGob);

        // Setup Camera
        _camGob = Instantiate(RTCam, new Vector3(0, -500, 0), Quaternion.identity);
        _cam = _camGob.GetComponent<Camera>();

        TextMeshProUGUI[] children = _camGob.gameObject.GetComponentsInChildren<TextMeshProUGUI>();

        _Port_ACidText = children[0];
        _Port_SQidText = children[1];
        _Port_SQidMarkText = children[2];

        _Starboard_ACidText = children[3];
        _Starboard_SQidText = children[4];
        _Starboard_SQidMarkText = children[5];

        _Port_PilotNameText = children[6];
        _Starboard_PilotNameText = children[7];

        _Port_ACidText.text = serialID;
        _Port_SQidText.text = string.Format("{0}", squadronID);
        _Port_SQidMarkText.text = string.Format("{0}", sectionID);

        _Starboard_ACidText.text = serialID;
        _Starboard_SQidText.text = string.Format("{0}", squadronID);
        _Starboard_SQidMarkText.text = string.Format("{0}", sectionID);

        _Port_PilotNameText.text = pilotName;
        _Starboard_PilotNameText.text = pilotName;



        // initialise RT
        if(_rt != null)
        {
            _rt.Release();
            Destroy(_rt);
        }
        _rt = new RenderTexture(2048, 2048, 16, RenderTextureFormat.ARGB32);
        _rt.Create();


        // set camera to render rt, capture PostRender and read from it.
        _cam.targetTexture = _rt;

        if(initialisedOnMenu == false)
        {
            Camera.onPostRender += PostRenderMenu;
            initialisedOnMenu = true;
        }
    }


    /// <summary>
    /// Fires after every camera renders, which is why it compares against _cam before doing any
    /// work.
    /// </summary>
    private void PostRender(Camera cam)
    {
        if (cam == _cam)
        {
            Texture2D mainTexture = new Texture2D(_rt.width, _rt.height);
            // ReadPixels copies from the active render target. Inside _cam's own post-render
            // callback, that target is _rt.
            mainTexture.ReadPixels(new Rect(0, 0, _rt.width, _rt.height), 0, 0);
            mainTexture.Apply();

            // Destroys the previous capture so that each build keeps only one Texture2D alive.
            if(_idTex != null)
                Destroy(_idTex);
            _idTex = mainTexture;

            if (rend != null && rend.materials != null)
            {
                rend.materials[0].SetTexture("_IDPanel", mainTexture);
                rend.materials[0].SetInt("_UseIDTex", 1);
            }

            //clean up stuff.
            Camera.onPostRender -= PostRender;
            // The five-second delay keeps the camera object around briefly after capture before it
            // is destroyed.
            Destroy(_camGob , 5);

            if (rend != null)
            {
                // The debris is given the same ID panel texture and _UseIDTex flag by copying
                // these material properties.
                SetDebrisMats(rend.materials[0]);
            }
        }
    }

    /// <summary>
    /// Captures the image in the same way as PostRender, but skips the null check on rend and does
    /// not set up debris materials.
    /// </summary>
    private void PostRenderMenu(Camera cam)
    {
        if (cam == _cam)
        {
            Texture2D mainTexture = new Texture2D(_rt.width, _rt.height);
            mainTexture.ReadPixels(new Rect(0, 0, _rt.width, _rt.height), 0, 0);
            mainTexture.Apply();

            if(_idTex != null)
                Destroy(_idTex);
            _idTex = mainTexture;

            if (rend.materials[0] != null)
            {
                rend.materials[0].SetTexture("_IDPanel", mainTexture);
                rend.materials[0].SetInt("_UseIDTex", 1);
            }

            //clean up stuff.
            Camera.onPostRender-= PostRender;
            Destroy (_camGob);
        }
    }


    /// <summary>
    /// Does the same material copying as DebrisMatCopier, but for every renderer under the
    /// aircraft's DebrisArtHeirarchy, including inactive ones.
    /// </summary>
    public void SetDebrisMats(Material matToCopy)
    {
        Renderer[] rends = aircraft.DebrisArtHeirarchy.GetComponentsInChildren<Renderer>(true);
        for (int i = 0; i < rends.Length; i++)
        {
            Material debrisMat = rends[i].material = Instantiate(rends[i].material);

            if (debrisMat.HasProperty("_IsWreckage"))
            {
                debrisMat.CopyPropertiesFromMaterial(matToCopy);
            }
            debrisMat.SetFloat("_IsWreckage", 0);
        }
    }
}
