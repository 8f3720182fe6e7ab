/*
 * Wraps one CamoData value as an asset created from the editor menu.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Scramble/Custom Camo", fileName = "New Custom Camo")]
public class CustomPaintjobSO : ScriptableObject
{
    public CamoData data;
}
