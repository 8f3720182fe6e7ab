/// <summary>
/// Value struct of map set-up values: distance, bearing, heading, starting heights, plane types and
/// counts, and squad ID strings.
/// </summary>
public struct MapConfig
{

    public float distanceToLW;
    public float bearingToLW;
    public float lwHeading;
    public float rafStartingHeight;
    public float luftStartingHeight;
    public int rafPlaneType;
    public int lwPlaneType;
    public int rafPlanes;
    public int luftPlanes;
    public string rafSquadID;
    public string luftSquadID;

}
