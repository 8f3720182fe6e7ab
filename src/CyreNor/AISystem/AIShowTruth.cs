/*
 * Two-state serializable choice stored per plane in scenario slot definitions.
 */
using System;
using UnityEngine;

namespace CyreNor.AISystem
{
    [Serializable]
    public enum AIShowTruth {HideTruth, ShowTruth};
}
