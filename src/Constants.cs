/*
 * Static unit-conversion factors and a damage-indicator frame spacing value.
 */
using UnityEngine;

public static class Constants {
    
    
    public static float MpsToMph = 2.23694f;
    public static float MetersToFeet = 3.28084f;

    public static int DamageIndicatorFrameSpacing = 10;
}
