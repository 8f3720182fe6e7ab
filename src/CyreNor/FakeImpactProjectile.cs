/*
 * Replays a straight-line projectile from a precomputed table of one position per frame.
 * CreatePath fills the table: a placeholder before spawn, a linear path up to the collision frame,
 * then the end point. UpdatePosition looks up a frame and shows the object only from spawn to
 * collision. CreatePath appends to the table, so ClearTrackedData must come first when a path is
 * reused.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CyreNor
{
    public class FakeImpactProjectile : MonoBehaviour
    {
        List<Vector3> positions = new List<Vector3>();

        int collisionFrame;

        int spawnFrame;

        public void TrackPosition(Vector3 position)
        {
            positions.Add (position);
        }

        public void ClearTrackedData()
        {
            positions.Clear();
        }

        public void UpdatePosition(int frame)
        {
            // A frame outside the table leaves position and visibility unchanged.
            if (frame < 0 || frame >= positions.Count)
            { 
                return;
            }

            transform.position = positions[frame];
            gameObject.SetActive (frame >= spawnFrame && frame <= collisionFrame);
        }

        /// <summary>
        /// Example: spawnFrame 2, frame 6, totalFrames 8 gives indices 0–1 at zero, 2–5 at lerp 0,
        /// 0.25, 0.5, 0.75, and 6–7 at endPoint.
        /// </summary>
        public void CreatePath(int spawnFrame, int frame, Vector3 startPos, Vector3 endPoint, int totalFrames)
        {
            collisionFrame = frame;
            this.spawnFrame = spawnFrame;

            gameObject.SetActive(true);
            for (int i = 0; i < spawnFrame; i++)
            {
                TrackPosition(Vector3.zero);
            }

            for (int i = spawnFrame; i < frame; i++)    
            {
                float lerpAmount = Mathf.InverseLerp (spawnFrame, frame, i);

                TrackPosition(Vector3.Lerp (startPos, endPoint, lerpAmount));
            }

            for (int i = frame; i < totalFrames; i++ )
            {
                TrackPosition(endPoint);
            }
        }
    }
}
