/*
 * Holds file-system paths: two squadron folders under Unity's persistent data path, each ending in
 * '/' so file names can be appended, and one relative decal image path.
 */
using UnityEngine;

public class DataPaths
{
    public static readonly string SquadronPath = Application.persistentDataPath + "/Squadrons/";
    public static readonly string SquadronPathBinary = Application.persistentDataPath + "/Squadronsbin/";
    public static readonly string DecalPath1 = "Resources/Decal1.png";
}
