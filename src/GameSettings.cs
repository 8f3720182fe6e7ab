/// <summary>
/// A serializable container for the match type, the remote player type, the lastIP string and the
/// match and map configurations. Its constructor fills both configurations with default values.
/// </summary>
[System.Serializable]
public class GameSettings
{
    public MatchType matchType;
    public RemotePlayerType remotePlayerType;
    public string lastIP;
    public MatchConfig matchConfig;
    public MapConfig mapConfig;
    
    /// <summary>
    /// The constructor replaces both configs, so a newly created GameSettings never has a null
    /// matchConfig or mapConfig. lastIP stays null and the two enums take their zero value.
    /// </summary>
    public GameSettings() 
    {
        matchConfig = new MatchConfig()
        {
            flightTime = 2.3f,
            planTime = 30f,
            reviewTime = 0f,
            getToPoint = true,
            destroyPlanes = false,
            planesToPoint = 2,
            planesToDestroy = 2,
            friendlyFire = false,
            friendlyCollision = false,
            remoteGhosts = true,
            matchTimeOptions = new float[] { 63f, 0.135f, 0.03f },
            gameplaySpeed = 100f,
            damageLossPerSecond = 0.3f,
            hostIsRAF = true,
            hotseatMatch = false,
        };

        mapConfig = new MapConfig()
        {
            luftPlanes = 2,
            rafPlanes = 2,
            distanceToLW = 500f,
            bearingToLW = 0f,
            lwHeading = 180f,
        };
    }
}
