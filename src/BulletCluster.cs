/*
 * Holds a cluster's individual bullet transforms together with its BulletClusterSchema asset.
 */
using System.Collections.Generic;
using CyreNor;
using UnityEngine;
using UnityEngine.Serialization;

public class BulletCluster : MonoBehaviour
{
    public List<Transform> IndividualBullets;
    public BulletClusterSchema Schema;
    
}
