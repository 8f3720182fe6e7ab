using UnityEngine;

public class SimpleWearRandomiser : MonoBehaviour
{
    public float WearRendRevealMin;
    public float WearRendRevealMax;
    public float WearOffestXMin;
    public float WearOffestXMax;
    public float WearOffestYMin;
    public float WearOffestYMax;

    /// <summary>
    /// Each call copies every child material again and draws new values, so repeat calls pile up
    /// material instances.
    /// </summary>
    public void SetRandomWear()
    {
        //get all of the children renderers
        Renderer[] rends = GetComponentsInChildren<Renderer>();
        //get a random wear offset
        float XOffset = Random.Range(WearOffestXMin, WearOffestXMax);
        float YOffset = Random.Range(WearOffestYMin, WearOffestYMax);
        float wearLevel = Random.Range(WearRendRevealMin, WearRendRevealMax);
        //loop through all renderers in array
        for (int i = 0; i < rends.Length; i++)
        {
            //Create unique instance of material
            Material m = rends[i].material = Instantiate(rends[i].material);
            //set wear values on material
            m.SetFloat("_WearReveal", wearLevel);
            m.SetVector("_WearNoiseOffset", new Vector3(XOffset, YOffset, 0));
        }
    }
}
