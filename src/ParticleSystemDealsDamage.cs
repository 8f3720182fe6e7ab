using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class ParticleSystemDealsDamage : MonoBehaviour {

    public GameObject Owner;
    public Vector3 Origin;

    public bool DestroyOnDeal = true;
    public float DamageDealt = 10f;

	private ParticleSystem _particleSystem;
    private List<ParticleCollisionEvent> _collisionEvents = new List<ParticleCollisionEvent>();

    private void Awake()
    {
        _particleSystem = GetComponent<ParticleSystem>();
    }

    /// <summary>
    /// "If a GameObject has ColliderWorldCollisions enabled and is hit by any of the Particles from a Particle System, OnParticleCollision is called on the script of the GameObject hit by the particle. Note that it will not be called on the script attached to the Particle System GameObject itself."
    /// </summary>
    /// <param name="other">Reference to the GameObject hit by the particle.</param>
    private void OnParticleCollision(GameObject other) {
        // A zero Origin means "unset" and falls back to this object's position, so a real origin
        // at the world origin cannot be expressed.
        var orig = Origin.sqrMagnitude == 0 ? transform.position : Origin;
        var info = new IncomingDamageInformation(DamageDealt, orig, Owner ?? this.gameObject);

        var numCollisionEvents = _particleSystem.GetCollisionEvents(other, _collisionEvents);
        for (int i = 0; i < numCollisionEvents; i++) {
            // One message per collision event, so several particles hitting together deal damage
            // several times. RequireReceiver logs an error when no component handles
            // ReceiveDamage.
            other.BroadcastMessage("ReceiveDamage", info, SendMessageOptions.RequireReceiver);
        }
    }
}
