namespace CyreNor
{
    /// <summary>
    /// Lightweight struct holding ID and Frame info about a given Projectile. 
    /// Used to bypass Unity Editor's infinite loading slowdown when serializing objects with large arrays.
    /// </summary>
    [System.Serializable]
    public struct ProjectileSummary
    {
        public int ID;
        public int FirstFrame;
        public int LastFrame;

        /// <summary>
        /// The frame count excludes one end; a projectile living only in frame 5 has Length 0.
        /// </summary>
        public int Length => LastFrame - FirstFrame;
    }
}
