/*
 * Four AI difficulty levels, serializable so plane slot data can store one per AI pilot.
 */
using System;

namespace CyreNor.AISystem
{
    [Serializable]
    public enum AIDifficulty
    {
        Easy,
        Medium,
        Hard,
        VeryHard
    }
}
