using UnityEngine;

public class TextToMeshWriter : MonoBehaviour
{
    //The string that you want your channel pack to display on this mesh
    //
    //use characters found here:
    //http://www.convertascii.com/text-art/iso-646us-ascii-codes.php
    //
    //remember that the numbers map to 0-9. like this: 
    //                           01234567 8 9
    float[] stringArray = { 2f, 0f, 6f, 4f, 3f };

    Material mapTextMaterial;
    public bool isSet = false;
    // Use this for initialization
    void Awake()
    {
        //get a reference to the material that we will be writing to.
        Renderer r = gameObject.transform.GetComponent<Renderer>();
        // Renderer.material creates this renderer's own material instance, so the text does not
        // change other objects sharing the material.
        mapTextMaterial = r.material;
    }

    void LateUpdate()
    {
        // The values are written once, in the first LateUpdate after Awake; set isSet to false to
        // write them again.
        if (!isSet)
        {
            //set array and size in material
            mapTextMaterial.SetFloatArray("_String_Chars", stringArray);
            mapTextMaterial.SetInt("_StringCharacterCount", stringArray.Length);
            isSet = true;

        }
    }
}
