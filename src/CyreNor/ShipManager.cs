/*
 * Spawns a convoy of ship prefabs under this object from a seed, so the same seed and prefab list
 * recreate the same convoy. Each call destroys the previous call's ships, records the seed in
 * CurrentSeed, then places ships one after another, each offset to a side and ahead of the last
 * along the convoy's heading. Instance is whichever manager ran Awake last.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CyreNor
{
    public class ShipManager : MonoBehaviour
    {
        private static ShipManager _instance;
        
        [SerializeField]
        private List<GameObject> _shipPrefabs = new List<GameObject>();
        
        private List<GameObject> _spawnedShips = new List<GameObject>();

        private const float MINIMUM_DISTANCE_FROM_CENTROID = 0;
        private const float MAXIMUM_DISTANCE_FROM_CENTROID = 2000;
        
        private const float MINIMUM_HORIZONTAL_OFFSET = 50;
        private const float MAXIMUM_HORIZONTAL_OFFSET = 300;
        
        private const float MINIMUM_VERTICAL_OFFSET = 150;
        private const float MAXIMUM_VERTICAL_OFFSET = 1200;

        private int _lastUsedSeed;
        
        public static ShipManager Instance => _instance;

        private void Awake()
        {
            _instance = this;
        }

        public int CurrentSeed => _lastUsedSeed;
        
        public void CreateRandomConvoy()
        {
            // Draws a seed and delegates, so CurrentSeed can later replay this convoy.
            CreateRandomConvoy(UnityEngine.Random.Range(int.MinValue, int.MaxValue));
        }

        public void CreateRandomConvoy(int seed)
        {
            _lastUsedSeed = seed;
            
            foreach (var go in _spawnedShips)
            {
                Destroy(go);
            }
            
            _spawnedShips.Clear();
            
            // Every value below comes from this generator in a fixed order; reordering or adding
            // draws changes the convoy for existing seeds. Ship count is 0 to 2 plus 0 to 3, so 0
            // to 5 ships.
            System.Random rand = new System.Random(seed);
            // Create random count of ships
            var shipCount = rand.Next() % 3 + rand.Next() % 4;

            // determine the main rotation angle of the convoy
            var headingForward = (float)(rand.NextDouble() * 360);
            
            // The ships will be facing a rotated version of this angle
            var headingRight = (float)(rand.NextDouble() * 360);

            // The first ship sits 0 to 2000 units from this object's origin, in a direction turned
            // by headingRight about the vertical axis, independent of the ships' own heading.
            var centroid = Mathf.Lerp(MINIMUM_DISTANCE_FROM_CENTROID, MAXIMUM_DISTANCE_FROM_CENTROID, (float)rand.NextDouble()) * Vector3.forward;
            centroid = Quaternion.Euler(0,headingRight,0) * centroid;

            // Start placing ships
            var nextPosition = centroid;
            var shipRotation = Quaternion.Euler(0, headingForward, 0);
            for (var count = 0; count < shipCount; count++)
            {
                // Next() is never negative, so the modulo yields a valid index; at least one
                // prefab is needed whenever any ship is spawned.
                var ship = Instantiate(_shipPrefabs[rand.Next() % _shipPrefabs.Count]);
                ship.transform.SetParent(this.transform, false);
                ship.transform.localPosition = nextPosition;
                ship.transform.localRotation = shipRotation;

                _spawnedShips.Add(ship);
                
                // Apply the offset to the next position value
                Vector3 offset = new Vector3(
                    (rand.NextDouble() > 0.5 ? -1 : 1) * Mathf.Lerp(MINIMUM_HORIZONTAL_OFFSET, MAXIMUM_HORIZONTAL_OFFSET, (float)rand.NextDouble()),
                    0,
                    Mathf.Lerp(MINIMUM_VERTICAL_OFFSET, MAXIMUM_VERTICAL_OFFSET, (float)rand.NextDouble())
                    );
                // The offset is drawn in the convoy frame, 50 to 300 units to either side and 150
                // to 1200 ahead, then turned by the heading so ships line up along the way they
                // face.
                offset = shipRotation * offset;

                nextPosition += offset;
            }
        }
    }
}
