using UnityEngine;

/// <summary>
/// Holds no behaviour; Start and Update are empty.
/// </summary>
public class AircraftDamagePanel : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
