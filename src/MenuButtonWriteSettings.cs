/*
 * Declares a component with no members, so attaching it has no effect.
 */
using CyreNor;
using UnityEngine;
using UnityEngine.UI;
using FMOD.Studio;
using FMODUnity;
using TMPro;

public class MenuButtonWriteSettings : MonoBehaviour
{

}
