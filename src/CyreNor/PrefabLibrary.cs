/*
 * Hands out assets held in one PrefabLibraryData: aircraft prefabs and art, sprites, silhouette
 * shapes and scales, effects, sounds, formations and editor ghosts. The first PrefabLibrary to
 * wake becomes the shared instance, and any later copy destroys its own game object. Static
 * accessors read through that shared instance, while most instance methods read their own
 * LibraryData, so both depend on the surviving object having woken. Lookups by airframe or air
 * force use switches and return null, or a default value, for any type a method does not list.
 * Each asset kind lists a different set of types. The shape helpers copy polygon points into new
 * Shapes paths or polylines, optionally shifted by an offset.
 */
using Shapes;
using System.Collections.Generic;
using Torletro;
using Torletro.PlayerLogin;
using Torletro.RoutingServer;
using UnityEngine;
using CyreNor;

namespace CyreNor
{
    public class PrefabLibrary : MonoBehaviour
    {
        /// <summary>
        /// Set by the first Awake. All static accessors below go through it.
        /// </summary>
        private static PrefabLibrary _instance;

        /// <summary>
        /// Assigned in the Unity inspector. Every lookup reads its assets from here.
        /// </summary>
        public PrefabLibraryData LibraryData;

        private void Awake()
        {
            // A later copy destroys its whole game object, not just this component, and the first
            // instance stays in place.
            if (_instance != null)
            {
                Destroy(this.gameObject);
                return;
            }

            _instance = this;
        }

        /// <summary>
        /// Logs a warning and returns null when no instance has woken yet, so callers must handle
        /// null.
        /// </summary>
        public static PrefabLibrary Instance()
        {
            if (_instance != null)
            {
                return _instance;
            }
            else
            {
                Debug.Log("!!WARNING!! PrefabLibrary instance does not exist");
                return null;
            }
        }

        public static Sprite GetPilotPortrait(NationType nationality, int spriteIndex)
        {
            Sprite retVal = null;

            List<Sprite> spriteList = new List<Sprite>();

            // Nationality picks the list. British and New Zealand share the RAF pilot list, German
            // uses the Luftwaffe list, and any other nation returns null.
            if (nationality == NationType.British || nationality == NationType.New_Zealand)
            {
                // british grab from british sprites.
                spriteList = _instance.LibraryData.RAFPilots_Sprites;
            }
            else if (nationality == NationType.German)
            {
                spriteList = _instance.LibraryData.LWPilots_Sprites;
            }
            else
            {
                return retVal;
            }

            // The index is clamped into the chosen list. With four sprites, index 7 gives the
            // sprite at 3 and index -2 gives the one at 0. The list needs at least one sprite for
            // the clamp to land on a valid slot.
            int max = spriteList.Count - 1;
            int correctedSpriteIndex = Mathf.Clamp(spriteIndex, 0, max);

            retVal = spriteList[correctedSpriteIndex];

            return retVal;
        }

        public static Sprite GetAirforceIcon(AirForceType airforce)
        {
            Sprite retVal = null;

            // Only the RAF and the Luftwaffe have icons, and any other value returns null.
            // FactionSprite also offers greyscale variants of the same icons.
            if (airforce == AirForceType.RoyalAirForce)
            {
                retVal = _instance.LibraryData.RAFIcon;
            }
            else if (airforce == AirForceType.Luftwaffe)
            {
                retVal = _instance.LibraryData.LuftwaffeIcon;
            }

            return retVal;
        }

        public GameObject GetAircraftPrefab(AirframeType airframeType)
        {
            GameObject retVal = null;

            // Nine airframes are listed here. Others, such as Do17, Ju88 and Blenheim, fall
            // through and return null.
            switch (airframeType)
            {
                case AirframeType.Me109:
                    retVal = LibraryData.Me109;
                    break;
                case AirframeType.Me110:
                    retVal = LibraryData.Me110;
                    break;
                case AirframeType.Spitfire:
                    retVal = LibraryData.Spitfire;
                    break;
                case AirframeType.Hurricane:
                    retVal = LibraryData.Hurricane;
                    break;
                case AirframeType.Defiant:
                    retVal = LibraryData.Defiant;
                    break;
                case AirframeType.Stuka:
                    retVal = LibraryData.Stuka_Bomber;
                    break;
                case AirframeType.Bomber_110:
                    retVal = LibraryData.Bomber_110;
                    break;
                case AirframeType.Gladiator:
                    retVal = LibraryData.Gladiator;
                    break;
                case AirframeType.He111:
                    retVal = LibraryData.He111;
                    break;
            }

            return retVal;
        }

        public GameObject GetArtPrefab(AirframeType typeToDeliver)
        {
            GameObject retVal = null;

            // Art covers a different set from the prefabs. It adds Do17, Ju88 and Blenheim but has
            // no Defiant, Gladiator or Bomber_110 entry, and those return null.
            switch (typeToDeliver)
            {
                case AirframeType.Spitfire:
                    retVal = LibraryData.Spitfire_Art;
                    break;
                case AirframeType.Hurricane:
                    retVal = LibraryData.Hurricane_Art;
                    break;
                case AirframeType.Me109:
                    retVal = LibraryData.Me109_Art;
                    break;
                case AirframeType.Me110:                    
                    // The Me110 art is stored under the Bf110 field.
                    retVal = LibraryData.Bf110_Art;
                    break;
                case AirframeType.Stuka:
                    retVal = LibraryData.Stuka_Art;
                    break;
                case AirframeType.Do17:
                    retVal = LibraryData.Do17_Art;
                    break;
                case AirframeType.Ju88:
                    retVal = LibraryData.Ju88_Art;
                    break;
                case AirframeType.He111:
                    retVal = LibraryData.He111_Art;
                    break;
                case AirframeType.Blenheim:
                    retVal = LibraryData.Blenheim_Art;
                    break;
            }

            return retVal;
        }

        public Polygon GetArrowPolygon()
        {
            return LibraryData.Arrow_Polygon;
        }

        /// <summary>
        /// Static, so it reads the shared instance. It lists twelve airframes, the widest set in
        /// this class.
        /// </summary>
        public static Sprite GetAircraftSprite(AirframeType airframe)
        {
            Sprite retVal = null;

            switch (airframe)
            {
                case AirframeType.Me109:
                    retVal = _instance.LibraryData.Me109_Sprite;
                    break;
                case AirframeType.Me110:
                    retVal = _instance.LibraryData.Me110_Sprite;
                    break;
                case AirframeType.Spitfire:
                    retVal = _instance.LibraryData.Spitfire_Sprite;
                    break;
                case AirframeType.Hurricane:
                    retVal = _instance.LibraryData.Hurricane_Sprite;
                    break;
                case AirframeType.Defiant:
                    retVal = _instance.LibraryData.Defiant_Sprite;
                    break;
                case AirframeType.Stuka:
                    retVal = _instance.LibraryData.Stuka_Sprite;
                    break;
                case AirframeType.Gladiator:
                    retVal = _instance.LibraryData.Gladiator_Sprite;
                    break;
                case AirframeType.Bomber_110:
                    retVal = _instance.LibraryData.Bomber110_Sprite;
                    break;
                case AirframeType.He111:
                    retVal = _instance.LibraryData.He111_Sprite;
                    break;
                case AirframeType.Do17:
                    retVal = _instance.LibraryData.Do17_Sprite;
                    break;
                case AirframeType.Ju88:
                    retVal = _instance.LibraryData.Ju88_Sprite;
                    break;
                case AirframeType.Blenheim:
                    retVal = _instance.LibraryData.Blenheim_Sprite;
                    break;
            }

            // Logs an error, but still returns null, whether the airframe is unlisted or its slot
            // in the data is empty.
            if (retVal == null)
            {
                Debug.LogError("Sprite for airframe: " + airframe.ToString() + " Not Implemented in Prefab Library");
            }

            return retVal;
        }

        public Polygon GetAircraftPolygon(AirframeType airframe)
        {
            // Unlisted airframes return this newly made default Polygon, not null. The listed set
            // matches GetAircraftPrefab.
            Polygon retVal = new Polygon();

            switch (airframe)
            {
                case AirframeType.Me109:
                    retVal = LibraryData.Me109_Polygon;
                    break;
                case AirframeType.Me110:
                    retVal = LibraryData.Me110_Polygon;
                    break;
                case AirframeType.Spitfire:
                    retVal = LibraryData.Spitfire_Polygon;
                    break;
                case AirframeType.Hurricane:
                    retVal = LibraryData.Hurricane_Polygon;
                    break;
                case AirframeType.Gladiator:
                    retVal = LibraryData.Gladiator_Polygon;
                    break;
                case AirframeType.Defiant:
                    retVal = LibraryData.Defiant_Polygon;
                    break;
                case AirframeType.Stuka:
                    retVal = LibraryData.Stuka_Polygon;
                    break;
                case AirframeType.Bomber_110:
                    retVal = LibraryData.Bomber110_Polygon;
                    break;
                case AirframeType.He111:
                    retVal = LibraryData.He111_Polygon;
                    break;
            }
            return retVal;
        }

        public Polyline GetAircraftPolyline(AirframeType airframe)
        {
            // Builds a new polyline from the stored polygon's points for the same nine airframes
            // as GetAircraftPolygon. Unlisted airframes get an empty polyline.
            Polyline retVal = new Polyline();

            switch (airframe)
            {
                case AirframeType.Me109:
                    // Vector2 is a struct, so each added point is a copy and editing the polyline
                    // leaves the stored polygon unchanged.
                    foreach(Vector2 point in LibraryData.Me109_Polygon.points)
                    {
                        retVal.AddPoint(point);
                    }
                    break;
                case AirframeType.Me110:
                    foreach (Vector2 point in LibraryData.Me110_Polygon.points)
                    {
                        retVal.AddPoint(point);
                    }
                    break;
                case AirframeType.Spitfire:
                    foreach (Vector2 point in LibraryData.Spitfire_Polygon.points)
                    {
                        retVal.AddPoint(point);
                    }
                    break;
                case AirframeType.Hurricane:
                    foreach (Vector2 point in LibraryData.Hurricane_Polygon.points)
                    {
                        retVal.AddPoint(point);
                    }
                    break;
                case AirframeType.Gladiator:
                    foreach (Vector2 point in LibraryData.Gladiator_Polygon.points)
                    {
                        retVal.AddPoint(point);
                    }
                    break;
                case AirframeType.Defiant:
                    foreach (Vector2 point in LibraryData.Defiant_Polygon.points)
                    {
                        retVal.AddPoint(point);
                    }
                    break;
                case AirframeType.Stuka:
                    foreach (Vector2 point in LibraryData.Stuka_Polygon.points)
                    {
                        retVal.AddPoint(point);
                    }
                    break;
                case AirframeType.Bomber_110:
                    foreach (Vector2 point in LibraryData.Bomber110_Polygon.points)
                    {
                        retVal.AddPoint(point);
                    }
                    break;
                case AirframeType.He111:
                    foreach (Vector2 point in LibraryData.He111_Polygon.points)
                    {
                        retVal.AddPoint(point);
                    }
                    break;
            }
            return retVal;
        }

        public PolylinePath GetPolylinePath(Polygon polygon)
        {
            // Copies the polygon's points in order into a new open path. The source polygon is not
            // modified.
            PolylinePath retVal = new PolylinePath();

            foreach(Vector2 point in polygon.points)
            {
                retVal.AddPoint(point);
            }
            return retVal;
        }

        public PolygonPath GetPolyPath(Polygon polygon)
        {
            // The same copy as GetPolylinePath, but into a closed PolygonPath.
            PolygonPath retVal = new PolygonPath();

            foreach(Vector2 point in polygon.points)
            {
                retVal.AddPoint(point);
            }
            return retVal;
        }

        public PolylinePath GetPolylinePath(Polygon polygon, Vector2 offset)
        {
            PolylinePath retVal = new PolylinePath();

            List<Vector2> shiftedPoints = new List<Vector2>();

            for(int i = 0; i < polygon.points.Count; i++)
            {
                // Vector2 is a struct, so shifting this local copy does not move the source point.
                // For example, (1, 2) with offset (0.5, -1) becomes (1.5, 1).
                Vector2 shiftedPoint = polygon.points[i];
                shiftedPoint.x += offset.x;
                shiftedPoint.y += offset.y;
                shiftedPoints.Add(shiftedPoint);
            }

            // The shifted points are added in the polygon's original order.
            foreach (Vector2 point in shiftedPoints)
            {
                retVal.AddPoint(point);
            }
            return retVal;
        }

        public PolygonPath GetPolyPath(Polygon polygon, Vector2 offset)
        {
            // The same shift-and-copy as the offset overload of GetPolylinePath, producing a
            // PolygonPath.
            PolygonPath retVal = new PolygonPath();

            List<Vector2> shiftedPoints = new List<Vector2>();

            for (int i = 0; i < polygon.points.Count; i++)
            {
                Vector2 shiftedPoint = polygon.points[i];
                shiftedPoint.x += offset.x;
                shiftedPoint.y += offset.y;
                shiftedPoints.Add(shiftedPoint);
            }

            foreach (Vector2 point in shiftedPoints)
            {
                retVal.AddPoint(point);
            }

            return retVal;
        }

        public Vector3 GetSilhouetteScale(AirframeType airframe)
        {
            Vector3 retVal = new Vector3();

            // Each airframe has a fixed slot: Me109 0, Me110 1, Spitfire 2, Hurricane 3, Gladiator
            // 4, Defiant 5, Stuka 6, Bomber_110 7, He111 8. So SilhouetteScales needs at least
            // nine entries in that order. Unlisted airframes get the zero vector from the
            // constructor above.
            switch (airframe)
            {
                case AirframeType.Me109:
                    retVal = LibraryData.SilhouetteScales[0];
                    break;
                case AirframeType.Me110:
                    retVal = LibraryData.SilhouetteScales[1];
                    break;
                case AirframeType.Spitfire:
                    retVal = LibraryData.SilhouetteScales[2];
                    break;
                case AirframeType.Hurricane:
                    retVal = LibraryData.SilhouetteScales[3];
                    break;
                case AirframeType.Defiant:
                    retVal = LibraryData.SilhouetteScales[5];
                    break;
                case AirframeType.Stuka:
                    retVal = LibraryData.SilhouetteScales[6];
                    break;
                case AirframeType.Bomber_110:
                    retVal = LibraryData.SilhouetteScales[7];
                    break;
                case AirframeType.Gladiator:
                    retVal = LibraryData.SilhouetteScales[4];
                    break;
                case AirframeType.He111:
                    retVal = LibraryData.SilhouetteScales[8];
                    break;
            }

            return retVal;
        }

        public static Animator FBXAnimator()
        {
            // This accessor and the static ones after it return the shared instance's assigned
            // assets as they are, and need the library to have woken.
            return _instance.LibraryData.FBXanimator;
        }

        public static ScrambleFxSchema BulletHit()
        {
            return _instance.LibraryData._BulletHit;
        }

        public static ScrambleFxSchema MetalCloud()
        {
            return _instance.LibraryData.MetalCloud;
        }

        public static ScrambleFxSchema SmallImpact()
        {
            return _instance.LibraryData.SmallImpact;
        }

        public OneshotSoundSchema SmallImpactSound()
        {
            // The sound accessors are instance methods, so they read this object's own
            // LibraryData.
            return LibraryData.SmallImpactSound;
        }

        public OneshotSoundSchema HeavyImpactSound()
        {
            return LibraryData.HeavyImpactSound;
        }

        public OneshotSoundSchema ExplosionSound()
        {
            return LibraryData.ExplosionSound;
        }

        public static ScrambleFxSchema ComponentHurt()
        {
            return _instance.LibraryData.ComponentHurt;
        }

        public static ScrambleFxSchema ComponentFailedWithoutImpact()
        {
            return _instance.LibraryData.ComponentFailedWithoutImpact;
        }

        public static ScrambleFxSchema WaterImpact()
        {
            return _instance.LibraryData.WaterImpact;
        }

        public static ScrambleFxSchema BulletSeaImpact()
        {
            return _instance.LibraryData.BulletSeaImpact;
        }

        public static ScrambleFxSchema FireballExplosion()
        {
            return _instance.LibraryData.FireballExplosion;
        }

        public static ScrambleFxSchema EscapeGraphic()
        {
            return _instance.LibraryData.EscapeGraphic;
        }

        public static GameObject GhostTickObj()
        {
            return _instance.LibraryData.GhostlineTickmark;
        }

        public FmodOneShotController OneShotSoundPrefab()
        {
            // Returns the prefab for one-shot sound controllers from this object's data.
            return LibraryData.OneShotSoundPrefab;
        }

        public static AutoPilotTuning DefaultAutoPilotPersonality()
        {
            return _instance.LibraryData.DefaultAutoPilotTuning;
        }

        public static LineRenderer PredictedStatesLineRenderer()
        {
            return _instance.LibraryData.PredictedStatesFlightPath;
        }

        public Formation GetFormation(AirForceType airForceType, int planeCount)
        {
            if(airForceType == AirForceType.RoyalAirForce)
            {
                // Formations are indexed by plane count minus one, so planeCount 3 returns the RAF
                // list's entry at index 2. A null list, or one with fewer entries than planeCount,
                // returns null.
                if(LibraryData.RAFFormations != null && LibraryData.RAFFormations.Count >= planeCount)
                {
                    return LibraryData.RAFFormations[planeCount-1];
                }
            }
            else
            {
                // Every air force other than the RAF, including Unknown, uses the Luftwaffe list.
                if (LibraryData.LWFormations != null && LibraryData.LWFormations.Count >= planeCount)
                {
                    return LibraryData.LWFormations[planeCount-1];
                }
            }

            return null;
        }

        public GameObject GetEditorGhost(AirframeType type)
        {
            GameObject retVal = null;

            // Although this is an instance method, it reads through the shared _instance and not
            // this object's LibraryData. Nine airframes are listed, and any other returns null.
            switch(type)
            {
                case AirframeType.Me109:
                    retVal = _instance.LibraryData.EditorGhost_Me109;
                    break;
                case AirframeType.Me110:
                    retVal = _instance.LibraryData.EditorGhost_Me110;
                    break;
                case AirframeType.Spitfire:
                    retVal = _instance.LibraryData.EditorGhost_Spit;
                    break;
                case AirframeType.Hurricane:
                    retVal = _instance.LibraryData.EditorGhost_Hurri;
                    break;
                case AirframeType.Defiant:
                    retVal = _instance.LibraryData.EditorGhost_Defiant;
                    break;
                case AirframeType.Gladiator:
                    retVal = _instance.LibraryData.EditorGhost_Gladiator;
                    break;
                case AirframeType.Stuka:
                    retVal = _instance.LibraryData.EditorGhost_Stuka;
                    break;
                case AirframeType.Bomber_110:
                    retVal = _instance.LibraryData.EditorGhost_Bomber110;
                    break;
                case AirframeType.He111:
                    retVal = _instance.LibraryData.EditorGhost_He111;
                    break;
            }

            return retVal;
        }

        public static Sprite FactionSprite(AirForceType airForce, bool greyscale = false)
        {
            Sprite retVal = null;

            // greyscale picks the grey icon variant. Only the RAF and the Luftwaffe have icons,
            // and anything else returns null.
            switch (airForce)
            {
                case AirForceType.RoyalAirForce:
                    retVal = greyscale ? _instance.LibraryData.RAFIconGreyscale : _instance.LibraryData.RAFIcon;
                    break;
                case AirForceType.Luftwaffe:
                    retVal = greyscale ? _instance.LibraryData.LuftwaffeIconGreyscale : _instance.LibraryData.LuftwaffeIcon;
                    break;
            }

            return retVal;
        }

        public static BailedPilotSchema GetBailedPilotSchema()
        {
            return _instance.LibraryData.DefaultBailedPilotSchema;
        }
    }
}
