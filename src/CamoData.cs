/*
 * Serializable set of camouflage settings: a custom on/off flag and preset name, five colors, a
 * blend sharpness, per-axis offsets, camo types, scale, angle and noise values, and an optional
 * single-direction mode.
 */
using System;
using UnityEngine;
using static SimpleCustomisationManager;

[Serializable]
public class CamoData
{
	[Header("Custom Camo")] public bool UseCustomCamo;
	public string PresetName = "New Preset";
	public Color CustomColor01;
	public Color CustomColor02;
	public Color CustomColor03;
	public Color CustomColor04;
	public Color CustomColor05;
	[Range(0.1f, 5f)] public float BlendSharpness;
	public Vector2 CamoOffsetX;
	public Vector2 CamoOffsetY;
	public Vector2 CamoOffsetZ;
	public Vector3 CamoScale;
	public Vector3 CamoAngle;
	public Vector3 CamoNoiseScale;
	public Vector3 CamoNoiseBlur;
	public CamoType camoTypeX;
	public CamoType camoTypeY;
	public CamoType camoTypeZ;
	public bool UseSingleDirection;
	public SingleDirection SingleDirectionToUse;
}
