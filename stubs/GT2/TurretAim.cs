// Stand-in for GT2's TurretAim, as the game's modified copy is used: turns the turret base (yaw) and barrels
// (pitch) toward AimPosition, or back to rest while idle, at a limited rate within traverse and elevation
// limits, and keeps a per-frame history of those angles for replay scrubbing.
using System.Collections.Generic;
using UnityEngine;

namespace GT2
{
    /// <summary>
    /// With turnRate 30 and a 0.02 s frame, each angle moves at most 0.6° per UpdatePosition. Yaw
    /// wraps through ±180° only when leftLimit plus rightLimit reaches 360, as with the defaults,
    /// and is clamped otherwise.
    /// </summary>
    public class TurretAim : MonoBehaviour
    {
        public Transform turretBase;
        public Transform barrels;
        public float turnRate = 30f;
        public float leftLimit = 180f;
        public float rightLimit = 180f;
        public float elevation = 60f;
        public float depression = 5f;

        public bool IsIdle;
        public Vector3 AimPosition;

        public float Yaw { get; private set; }
        public float Pitch { get; private set; }

        private readonly List<Vector2> _frames = new List<Vector2>();

        public void UpdatePosition()
        {
            float targetYaw = 0f;
            float targetPitch = 0f;
            if (!IsIdle)
            {
                Vector3 basePos = turretBase != null ? turretBase.position : transform.position;
                Vector3 barrelPos = barrels != null ? barrels.position : basePos;
                Vector3 toBase = transform.InverseTransformDirection(AimPosition - basePos);
                Vector3 toBarrel = transform.InverseTransformDirection(AimPosition - barrelPos);
                targetYaw = Mathf.Atan2(toBase.x, toBase.z) * Mathf.Rad2Deg;
                targetPitch = Mathf.Atan2(toBarrel.y, new Vector2(toBarrel.x, toBarrel.z).magnitude) * Mathf.Rad2Deg;
            }
            float step = turnRate * Time.deltaTime;
            if (leftLimit + rightLimit >= 360f)
            {
                Yaw = Mathf.MoveTowardsAngle(Yaw, targetYaw, step);
            }
            else
            {
                Yaw = Mathf.MoveTowards(Yaw, Mathf.Clamp(targetYaw, -leftLimit, rightLimit), step);
            }
            Pitch = Mathf.MoveTowards(Pitch, Mathf.Clamp(targetPitch, -depression, elevation), step);
            Apply();
        }

        public void TrackFrame()
        {
            _frames.Add(new Vector2(Yaw, Pitch));
        }

        public void ScrubToFrame(int frame)
        {
            if (_frames.Count == 0)
            {
                return;
            }
            Vector2 angles = _frames[Mathf.Clamp(frame, 0, _frames.Count - 1)];
            Yaw = angles.x;
            Pitch = angles.y;
            Apply();
        }

        public void ClearTrackedData()
        {
            _frames.Clear();
        }

        private void Apply()
        {
            if (turretBase != null)
            {
                turretBase.localRotation = Quaternion.Euler(0f, Yaw, 0f);
            }
            if (barrels != null)
            {
                barrels.localRotation = Quaternion.Euler(-Pitch, 0f, 0f);
            }
        }
    }
}
