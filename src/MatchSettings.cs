/*
 * Match configuration and small enums declared outside the CyreNor namespace. MatchConfig gathers
 * timers, victory conditions, friendly-fire and collision switches, and host options in one
 * serializable value.
 */
using System;

[Serializable]
public struct MatchConfig
{
    public float flightTime;
    public float planTime;
    public float reviewTime;
    public bool getToPoint;
    public bool destroyPlanes;
    public int planesToPoint;
    public int planesToDestroy;
    public bool friendlyFire;
    public bool friendlyCollision;
    public bool remoteGhosts;
    /// <summary>
    /// Null in a default value and shared between copies of MatchConfig.
    /// </summary>
    public float[] matchTimeOptions;
    public float gameplaySpeed;
    public float damageLossPerSecond;
    public int turnLimit;
    public bool hostIsRAF;
    public bool hotseatMatch;
}

[Serializable]
public enum MatchType
{
    Local,
    Remote,
    Scripted,
    Recording
}

[Serializable]
public enum RAFPlaneType
{
    Spit,
    Hurri
}

[Serializable]
public enum RemotePlayerType
{
    Host,
    Connection
}

public enum orientation
{
    COL,
    ROW
}
