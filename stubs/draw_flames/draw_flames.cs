// Stand-in for the flame effect asset's draw_flames component: holds its pause flag and spectrum texture;
// keeps no fuel-source cache (it draws nothing), so resetting that cache has nothing to clear.
using UnityEngine;

public class draw_flames : MonoBehaviour
{
    public bool pauseFlames;
    public Texture2D spectrum_map;

    public void Reset_Fuel_Source_Cache()
    {
    }
}
