/*
 * Builds the runtime templates under the prefab root and registers each one under a "Templates/"
 * name. These are blank objects, a one-pixel sprite, a bullet cluster, a bailed pilot, sound and
 * match managers, formations of one to four slots, and one aircraft per airframe row. The aircraft
 * come last because each uses the shared render-texture camera and ghost made just before them.
 * Aircraft data comes from loaded definition and schema assets, while the table below supplies
 * size, bullet type, gun count, fire rate and ammunition.
 */
using System.Collections.Generic;
using CyreNor;
using TMPro;
using UnityEngine;
using static Example.Host;

namespace Example
{
    // The prefabs the code instantiates, built under EngineLoop.PrefabRoot from the shipped data, with blank
    // art, and registered where PrefabLibraryData.json points (Assets/Resources is where Unity keeps them).
    public static class Templates
    {
        /// <summary>
        /// One row of the aircraft table; Name must match both an AirframeType member and an asset
        /// under Aircraft/.
        /// </summary>
        sealed class Airframe
        {
            public string Name, Bullet;
            public bool Bomber;
            public float Size;
            public int Guns, Rpm, Clip;
        }

        /// <summary>
        /// Per-airframe gun and size data; the Spitfire row, for example, gives four guns of 300
        /// rounds each at 1150 rounds per minute and a damage reach of 2.5.
        /// </summary>
        static readonly Airframe[] Airframes =
        {
            new Airframe { Name = "Spitfire", Bullet = "Bullet_303", Size = 5, Guns = 4, Rpm = 1150, Clip = 300 },
            new Airframe { Name = "Hurricane", Bullet = "Bullet_303", Size = 5, Guns = 4, Rpm = 1150, Clip = 330 },
            new Airframe { Name = "Gladiator", Bullet = "Bullet_303", Size = 5, Guns = 2, Rpm = 1150, Clip = 400 },
            new Airframe { Name = "Defiant", Bullet = "Bullet_303", Size = 5.5f, Guns = 2, Rpm = 1150, Clip = 600 },
            new Airframe { Name = "Me109", Bullet = "Cannon_20mm", Size = 5, Guns = 2, Rpm = 520, Clip = 60 },
            new Airframe { Name = "Me110", Bullet = "Cannon_20mm", Size = 7, Guns = 2, Rpm = 520, Clip = 180 },
            new Airframe { Name = "Bomber_110", Bullet = "Bullet_792", Size = 7, Guns = 2, Rpm = 1100, Clip = 500, Bomber = true },
            new Airframe { Name = "Stuka", Bullet = "Bullet_792", Size = 6, Guns = 2, Rpm = 1100, Clip = 500, Bomber = true },
            new Airframe { Name = "He111", Bullet = "Bullet_792", Size = 9, Guns = 1, Rpm = 1100, Clip = 750, Bomber = true },
        };

        /// <summary>
        /// Slot offsets for the game formations; formation n uses the first n, so four formations
        /// are registered.
        /// </summary>
        static readonly Vector3[] FingerFour = { new Vector3(0, 0, 0), new Vector3(-20, 0, -15), new Vector3(20, 0, -15), new Vector3(40, 0, -30) };

        public static void Build()
        {
            Transform root = EngineLoop.PrefabRoot;
            Register("Blank", Go("Blank", root));
            Register("Ship", Go("Ship", root));
            // A 1x1 sprite made from a new texture, registered under the blank sprite name.
            Resources.Register("Templates/BlankSprite", Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero));
            BulletCluster cluster = Add<BulletCluster>(root, "BulletCluster");
            cluster.Schema = Load<BulletClusterSchema>("Projectiles/Cluster");
            cluster.IndividualBullets = new List<Transform>();
            // Eight tracer children are created for the cluster.
            for (int i = 0; i < 8; i++)
            {
                cluster.IndividualBullets.Add(Go("Tracer" + i, cluster.transform).transform);
            }
            Register("BulletCluster", cluster.gameObject);
            Register("BailedPilot", BuildBailedPilot(root));
            Register("OneShotSound", Add<FmodOneShotController>(root, "OneShotSound").gameObject);
            Register("MatchManager", Add<MatchManager>(root, "MatchManager").gameObject);
            for (int n = 1; n <= FingerFour.Length; n++)
            {
                Formation formation = Add<Formation>(root, "Formation" + n);
                formation.planesInFormation = new List<Transform>();
                for (int i = 0; i < n; i++)
                {
                    Transform slot = Go("Slot" + i, formation.transform).transform;
                    slot.localPosition = FingerFour[i];
                    formation.planesInFormation.Add(slot);
                }
                Register("Formation" + n, formation.gameObject);
            }
            GameObject rtCam = Add<Camera>(root, "RTCam").gameObject;
            // Eight ID text objects under the camera that every aircraft's ID panel shares.
            for (int i = 0; i < 8; i++)
            {
                Add<TextMeshProUGUI>(rtCam.transform, "IDText" + i, ui: true);
            }
            // One ghost template, given to every aircraft.
            Ghost ghost = Add<Ghost>(root, "Ghost");
            ghost.MovingGhost = Go("MovingGhost", ghost.transform).transform;
            ghost.StaticGhost = Go("StaticGhost", ghost.transform).transform;
            foreach (Airframe a in Airframes)
            {
                Register(a.Name, BuildAircraft(a, root, rtCam, ghost).gameObject);
            }
        }

        /// <summary>
        /// Builds the pilot with an animation child that holds a character controller, two
        /// animators and four clips. Each clip is named after its field with the underscores
        /// trimmed, so _pilotIdleClip becomes pilotIdleClip.
        /// </summary>
        static GameObject BuildBailedPilot(Transform root)
        {
            GameObject pilot = Go("BailedPilot", root);
            BailedPilotAnimationSetter anim = Add<BailedPilotAnimationSetter>(pilot.transform, "Animation");
            anim.Set("_characterController", anim.gameObject.AddComponent<CharacterAnimController>())
                .Set("_parachuteAnimator", Add<Animator>(anim.transform, "Parachute"))
                .Set("_pilotAnimator", Add<Animator>(anim.transform, "Pilot"));
            foreach ((string field, float length) in new[] { ("_parachuteOpeningClip", 1.5f), ("_parachuteIdleClip", 2f), ("_pilotIdleClip", 2f), ("_pilotSeatedIdleClip", 2f) })
            {
                anim.Set(field, new AnimationClip { name = field.Trim('_'), length = length });
            }
            return pilot;
        }

        /// <summary>
        /// Every template shares the Templates/ prefix, which is where Build's own sprite
        /// registration also goes.
        /// </summary>
        static void Register(string name, GameObject go) => Resources.Register("Templates/" + name, go);

        /// <summary>
        /// Builds one aircraft from a table row. It gets a definition asset, art hierarchies with
        /// an empty mesh and a shaderless material, history line ends, an ID panel, a damage body
        /// with one bit per damageable component of the definition, and the guns.
        /// </summary>
        static Aircraft BuildAircraft(Airframe a, Transform root, GameObject rtCam, Ghost ghost)
        {
            Aircraft plane = Add<Aircraft>(root, a.Name);
            plane._aircraftDefinitionObject = Load<AircraftDefinitionObject>("Aircraft/" + a.Name);
            plane.IsBomber = a.Bomber;
            // Enum.Parse throws if Name is not an AirframeType member.
            plane.info.airframeType = System.Enum.Parse<AirframeType>(a.Name);
            plane.GhostPrefab = ghost;
            plane.HealthyArtHeirarchy = Go("HealthyArt", plane.transform);
            // Debris art is created with false; the wing debris objects below are placed under it.
            plane.DebrisArtHeirarchy = Go("DebrisArt", plane.transform, false);
            plane.fuselageRenderer = Add<MeshFilter>(plane.HealthyArtHeirarchy.transform, "Fuselage");
            plane.fuselageRenderer.mesh = new Mesh();
            plane.fuselageRenderer.gameObject.AddComponent<MeshRenderer>().material = new Material((Shader)null);
            plane.Set("_historyLineFrontTransform", Go("HistoryFront", plane.transform).transform);
            plane.Set("_historyLineBackTransform", Go("HistoryBack", plane.transform).transform);
            plane.iDPanelGenerator = Add<IDPanelGenerator>(plane.transform, "IDPanel");
            plane.iDPanelGenerator.RTCam = rtCam;
            plane.iDPanelGenerator.aircraft = plane;
            plane._damageBody = Add<DamageBody>(plane.transform, "DamageBody");
            plane._damageBody._size = a.Size;
            foreach (DamageComponentDefinition part in plane._aircraftDefinitionObject.data.DamageableComponentDefs)
            {
                TalvebexDamageBit bit = Add<TalvebexDamageBit>(plane._damageBody.transform, part.PartName);
                bit.transform.localPosition = part.LocalPositionOnAirplane;
                bit.PartType = part.PartType;
                // Each bit reaches half the airframe size, for example 3.5 for the Me110 at size
                // 7.
                bit._distanceToDamage = a.Size * 0.5f;
                bit.Set("_allowPenetration", false);
                // Only wing parts get failure debris, using the Wing debris schema, an object
                // named after the part under the debris art, and the part's position as offset.
                if (part.PartType == DamagePartType.Wing_Left || part.PartType == DamagePartType.Wing_Right)
                {
                    plane._FailureDebrisDefinitions.Add(new FailureDebrisDefinition { PartType = part.PartType, Schema = Load<DebrisSchema>("Debris/Wing"),
                        ObjectToDuplicate = Go(part.PartName, plane.DebrisArtHeirarchy.transform), LocalPosOffset = part.LocalPositionOnAirplane });
                }
            }
            ProjectileSchema bullet = Load<ProjectileSchema>("Projectiles/" + a.Bullet);
            for (int i = 0; i < a.Guns; i++)
            {
                Gun gun = Add<Gun>(plane.transform, "Gun" + i);
                // Gun i sits at x = ±(1 + i), alternating sides and starting left: -1, 2, -3, 4
                // for four guns, all 1 unit forward.
                gun.transform.localPosition = new Vector3((i % 2 == 0 ? -1 : 1) * (1 + i), 0, 1);
                // Each gun has one clip of the row's size, the row's fire rate and a 2 second
                // reload.
                gun.Set("_bulletDefinition", bullet).Set("_parentAircraft", plane)
                   .Set("_definition", new GunDefinition { ClipSize = a.Clip, TotalClips = 1, FireRate_RPM = a.Rpm, ReloadTime_s = 2 });
                plane.Weapons.Add(gun);
            }
            return plane;
        }
    }
}
