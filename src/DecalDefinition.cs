/*
 * Serializable decal placement: position, rotation vector and integer ID.
 */
using System;
using UnityEngine;

[Serializable]
public struct DecalDefinition
{
    public Vector3 decalLocation;
    public Vector3 decalRotation;
    public int decalID;
}
