/*
 * Holds one set of match settings that survives scene loads and is reached through the static
 * instance. Awake makes the newest DataObject the instance and destroys the previous one's
 * GameObject. SetSettings copies the given choices into the nested MatchSettings. It keeps the
 * existing value for several fields when the input is zero or out of range, and it clamps gameplay
 * speed. MatchSettings supplies defaults for anything never set.
 */
using CyreNor.Diagnostics;
using UnityEngine;

[System.Serializable]
public class DataObject : MonoBehaviour 
{
    public static DataObject instance;
    public MatchSettings matchSettings;

    void Awake()
    {
        // When another DataObject already exists, the newer one wins and the older one's whole
        // GameObject is destroyed, along with any other components on it.
        if (instance != null)
        {
            this.LogWarning("DATAOBJECT: destroying existing instance and replacing with a newly-created one.");
            Destroy(instance.gameObject);
        }

        instance = this;
        // Keeps this GameObject alive when the scene changes, so matchSettings persists.
        DontDestroyOnLoad(gameObject);
    }

    public void SetSettings(float _flightTime, float _planTime, float _reviewTime, float _startingRange,
        bool _getToPoint, bool _destroyPlanes, int _planesToPoint, int _planesToDestroy, int _rafPlanes, float _rafStartingHeight,
        int _luftPlanes, float _luftStartingHeight, bool _friendlyFire, bool _remoteGhosts, float[] _matchTimeOptions, float _gameplaySpeed, int _turnLimit, 
        bool _friendlyCollision, string _rafSquadID, string _luftSquadID, int _rafPlaneType, int _lwPlaneType, float _damageLossPerSecond, 
        bool _hostIsRAF, bool _isHotSeat, float _bearingToLW, float _lwHeading, CamoData _customCamoRAF, CamoData _customCamoLW)
    {
        // Only a positive flight time replaces the current one; zero or negative keeps the default
        // 2.3 or the previously set value.
        if (_flightTime != 0 && _flightTime > 0)
            matchSettings.flightTime = _flightTime;

        // Unlike flight time, zero is accepted here; only values at or below -1 are ignored.
        if (_planTime > -1)
            matchSettings.planTime = _planTime;

        // Accepts values above -1 except zero, so 0 keeps the current value while -0.5 would be
        // stored.
        if (_reviewTime != 0 && _reviewTime > -1)
            matchSettings.reviewTime = _reviewTime;

        // Distance is overwritten when a range is given, or when the height gap exceeds 14 even
        // with a zero range: heights 20 and 35 give a gap of 15, so a range of 0 is stored.
        if (_startingRange != 0 || Mathf.Abs(_rafStartingHeight - _luftStartingHeight) > 14)//14 is from the min altitude difference for dogfighting. Altitude 20 to 34.
        {
            matchSettings.distanceToLW = _startingRange;
        }

        matchSettings.bearingToLW = _bearingToLW;
        matchSettings.lwHeading = _lwHeading;

        matchSettings.getToPoint = _getToPoint;
        matchSettings.destroyPlanes = _destroyPlanes;
        matchSettings.damageLossPerSecond = _damageLossPerSecond;

        // Stored first, then clamped to 30–134: 150 becomes 134, 10 becomes 30, 100 stays.
        matchSettings.gameplaySpeed = _gameplaySpeed;       

        if (_gameplaySpeed > 134)
            matchSettings.gameplaySpeed = 134;
        else if (_gameplaySpeed < 30)
            matchSettings.gameplaySpeed = 30;

        // These counts and heights follow the flight-time rule: zero or negative input leaves the
        // existing value in place.
        if (_planesToPoint != 0 && _planesToPoint > 0)
            matchSettings.planesToPoint = _planesToPoint;

        if (_planesToDestroy != 0 && _planesToDestroy > 0)
            matchSettings.planesToDestroy = _planesToDestroy;

        if (_rafPlanes != 0 && _rafPlanes > 0)
            matchSettings.rafPlanes = _rafPlanes;

        if (_rafStartingHeight != 0 && _rafStartingHeight > 0)
            matchSettings.rafStartingHeight = _rafStartingHeight;

        if (_luftPlanes != 0 && _luftPlanes > 0)
            matchSettings.luftPlanes = _luftPlanes;

        if (_luftStartingHeight != 0 && _luftStartingHeight > 0)
            matchSettings.luftStartingHeight = _luftStartingHeight;

        // From here on, every value is copied as passed, including a zero turn limit or null
        // strings and camo data.
        matchSettings.turnLimit = _turnLimit;

        matchSettings.friendlyFire = _friendlyFire;
        matchSettings.friendlyCollision = _friendlyCollision;
        matchSettings.remoteGhosts = _remoteGhosts;
        // Stores the caller's array reference, so later changes to that array show up in the
        // settings.
        matchSettings.matchTimeOptions = _matchTimeOptions;

        matchSettings.rafSquadID = _rafSquadID;
        matchSettings.luftSquadID = _luftSquadID;
        matchSettings.rafPlaneType = _rafPlaneType;
        matchSettings.lwPlaneType = _lwPlaneType;

        matchSettings.hostIsRAF = _hostIsRAF;
        matchSettings.hotseatMatch = _isHotSeat;

        matchSettings.rafCustomCamo = _customCamoRAF;
        matchSettings.lwCustomCamo = _customCamoLW;
    }

    public void ShowExampleBombers(bool showBombers)
    {
        matchSettings.showExampleBombers = showBombers;
    }

    [System.Serializable]
    public class MatchSettings
    {
        public MatchType matchType;

        public RemotePlayerType remotePlayerType;

        //match settings
       public float flightTime = 2.3f;
       public float planTime = 30;
       public float reviewTime;
    
       public string lastIP;

        public float distanceToLW = 500f;
        public float bearingToLW;
        public float lwHeading = 180;
    

        public bool getToPoint = true;
        public bool destroyPlanes;
        public int planesToPoint = 2;
        public int planesToDestroy = 2;

        public bool friendlyFire;
        public bool friendlyCollision;

        public int turnLimit;

        public bool remoteGhosts = true;
        public float[] matchTimeOptions = new float[] { 63, (2 * 6.75f) / 100, 3f / 100 };

        /// <summary>
        /// The default of 100 lies inside the range SetSettings clamps to.
        /// </summary>
        public float gameplaySpeed = 100;
        public float damageLossPerSecond = 0.3f;

        //rafLuft info
        public int rafPlanes;
        public float rafStartingHeight;
        public string rafSquadID;

        public int luftPlanes;
        public float luftStartingHeight;
        public string luftSquadID;

        public bool hostIsRAF = true;
        public int rafPlaneType;
        public int lwPlaneType;

        public CamoData rafCustomCamo;
        public CamoData lwCustomCamo;

        public bool hotseatMatch = false;
        public bool showExampleBombers = false;
    }

    [System.Serializable]

    public enum MatchType {Local, Remote, Scripted, Recording}

    [System.Serializable]
    public enum RemotePlayerType { Host, Connection }

    [System.Serializable]
    public enum RAFPlaneType { Spit, Hurri }
}
