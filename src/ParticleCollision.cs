/*
 * Extinguishes each ExtinguishableFire on colliders hit by this object's particles, checking every
 * collision event reported for the touched object.
 */
using System.Collections.Generic;
using UnityEngine;

public class ParticleCollision : MonoBehaviour
{
    private ParticleSystem m_ParticleSystem;
    private List<ParticleCollisionEvent> m_CollisionEvents = new List<ParticleCollisionEvent>();
    
    void Start () {
        m_ParticleSystem = GetComponent<ParticleSystem> ();
    }

    void OnParticleCollision (GameObject other) {
        // The list is reused across calls; GetCollisionEvents fills it and returns how many events
        // to read.
        var collisionEventsCount = m_ParticleSystem.GetCollisionEvents(other, m_CollisionEvents);
        for (int i = 0; i < collisionEventsCount; i++)
        {
            var collider = m_CollisionEvents[i].colliderComponent;
            var fire = collider.GetComponent<ExtinguishableFire>();
            if (fire != null)
            {
                fire.Extinguish();
            }
        }
    }

}
