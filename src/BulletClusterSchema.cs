/*
 * Asset, created from the Scramble menu, holding a cluster's spread angles in degrees and its
 * visual spawn ratio.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "NewBulletClusterSchema", menuName = "Scramble/BulletCluster Schema")]
public class BulletClusterSchema : ScriptableObject
{
    public float VerticalSpreadAngle_deg = 1.0f;
    public float HorizontalSpreadAngle_deg = 1.0f;
    
    public float VisualSpawnRatio = 1.0f;
}
