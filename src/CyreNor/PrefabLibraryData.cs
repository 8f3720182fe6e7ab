/*
 * Bundles, as one Unity ScriptableObject asset, serialized references to aircraft and art prefabs,
 * sprites, Shapes polygons, effect and sound schemas, autopilot tuning, formations, and pilot and
 * flag sprites. The class has no methods or logic of its own. Every value is assigned in the Unity
 * inspector on the asset and read by any code that holds a reference to it. Unassigned slots stay
 * null, so readers must handle that.
 */
using System.Collections.Generic;
using UnityEngine;
using Shapes;
using Crest;

namespace CyreNor
{
    /// <summary>
    /// CreateAssetMenu adds a PrefabLibraryData entry under Assets &gt; Create, so instances live
    /// as project assets; creating one from code uses ScriptableObject.CreateInstance rather than
    /// new.
    /// </summary>
    [CreateAssetMenu(menuName = "PrefabLibraryData")]
    public class PrefabLibraryData : ScriptableObject
    {
        /// <summary>
        /// Each Header attribute only draws a label above the next field in the inspector, grouping
        /// what follows; it has no runtime effect.
        /// </summary>
        [Header("Playable Aircraft")]
        public GameObject Me109;
        /// <summary>
        /// Unity stores serialized values by field name, so renaming any field here drops its
        /// assigned reference on existing assets unless FormerlySerializedAs is added.
        /// </summary>
        public GameObject Me110;
        public GameObject Stuka;
        public GameObject Spitfire;
        public GameObject Hurricane;
        public GameObject Gladiator;
        public GameObject Defiant;

        [Header("Bombers")]
        public GameObject Bomber_110;
        public GameObject He111;
        public GameObject Stuka_Bomber;

        [Header("Art Prefabs")]
        public GameObject Me109_Art;
        public GameObject Bf110_Art;
        public GameObject Spitfire_Art;
        public GameObject Hurricane_Art;
        public GameObject Stuka_Art;
        public GameObject Do17_Art;
        public GameObject Ju88_Art;
        public GameObject He111_Art;
        public GameObject Blenheim_Art;

        [Header("Aircraft Sprites")]
        public Sprite Me109_Sprite;
        public Sprite Me110_Sprite;
        public Sprite Stuka_Sprite;
        public Sprite Spitfire_Sprite;
        public Sprite Hurricane_Sprite;
        public Sprite Gladiator_Sprite;
        public Sprite Defiant_Sprite;
        public Sprite Bomber110_Sprite;
        public Sprite He111_Sprite;
        public Sprite Blenheim_Sprite;
        public Sprite Ju88_Sprite;
        public Sprite Do17_Sprite;

        [Header("Aircraft Silouettes")]
        public Polygon Me109_Polygon;
        public Polygon Me110_Polygon;
        public Polygon Stuka_Polygon;
        public Polygon Spitfire_Polygon;
        public Polygon Hurricane_Polygon;
        public Polygon Gladiator_Polygon;
        public Polygon Defiant_Polygon;
        public Polygon Bomber110_Polygon;
        public Polygon He111_Polygon;
        public Polygon Arrow_Polygon;
        /// <summary>
        /// Unity serializes list elements in the order set in the inspector, so code that indexes
        /// this list depends on that order being kept.
        /// </summary>
        [SerializeField]
        public List<Vector3> SilhouetteScales;

        [Header("Faction Art")]
        public Sprite LuftwaffeIcon;
        public Sprite RAFIcon;
        public Sprite LuftwaffeIconGreyscale;
        public Sprite RAFIconGreyscale;

        [Header("Tools")]
        public Animator FBXanimator;

        [Header("FX")]
        public ScrambleFxSchema _BulletHit;
        public ScrambleFxSchema MetalCloud;
        public ScrambleFxSchema SmallImpact;
        public ScrambleFxSchema ComponentHurt;
        public ScrambleFxSchema ComponentFailedWithoutImpact;
        public ScrambleFxSchema WaterImpact;
        public ScrambleFxSchema BulletSeaImpact;
        public ScrambleFxSchema EscapeGraphic;
        public ScrambleFxSchema FireballExplosion;
        public GameObject GhostlineTickmark;
        public LineRenderer PredictedStatesFlightPath;

        [Header("Sound")]
        public FmodOneShotController OneShotSoundPrefab;
        public OneshotSoundSchema SmallImpactSound;
        public OneshotSoundSchema HeavyImpactSound;
        public OneshotSoundSchema ExplosionSound;

        public AutoPilotTuning DefaultAutoPilotTuning;

        /// <summary>
        /// These formation lists are kept per side and are serialized like the other lists; their
        /// contents and order come only from the asset.
        /// </summary>
        [SerializeField]
        public List<Formation> RAFFormations;
        [SerializeField]
        public List<Formation> LWFormations;

        [Header("Editor Ghosts")]
        public GameObject EditorGhost_Me109;
        public GameObject EditorGhost_Me110;
        public GameObject EditorGhost_Spit;
        public GameObject EditorGhost_Hurri;
        public GameObject EditorGhost_Defiant;
        public GameObject EditorGhost_Gladiator;
        public GameObject EditorGhost_Stuka;
        public GameObject EditorGhost_Bomber110;
        public GameObject EditorGhost_He111;

        [Header("Bailed Pilots")]
        public BailedPilotSchema DefaultBailedPilotSchema;

        /// <summary>
        /// Pilot sprites are split into one list per side, each filled in the inspector.
        /// </summary>
        [Header("Pilot Sprites")]
        public List<Sprite> RAFPilots_Sprites;
        public List<Sprite> LWPilots_Sprites;

        [Header("Flag sprites")]
        public List<Sprite> NationFlags;
    }
}
