// Stand-in for the game's orbs (RoR2.Orbs): a lightning orb that picks the nearest enemy in range,
// and a manager that deals each queued orb's damage on the next step.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RoR2.Orbs
{
    public abstract class Orb
    {
        public Vector3 origin;
        public HurtBox target;
        public abstract void OnArrival();
    }

    public class LightningOrb : Orb
    {
        public enum LightningType { Ukulele, Loader }

        public GameObject attacker, inflictor;
        public float damageValue, procCoefficient = 1f, speed, range;
        public TeamIndex teamIndex;
        public bool isCrit;
        public LightningType lightningType;
        public int bouncesRemaining, targetsToFindPerBounce;
        public DamageType damageType;
        public List<HealthComponent> bouncedObjects;

        /// <summary>The nearest living enemy within range that the orb hasn't reached yet.</summary>
        public HurtBox PickNextTarget(Vector3 position)
        {
            var body = CharacterBody.readOnlyInstancesList
                .Where(b => b.teamComponent.teamIndex != teamIndex && b.healthComponent.alive && !bouncedObjects.Contains(b.healthComponent))
                .Where(b => Vector3.Distance(b.transform.position, position) <= range)
                .OrderBy(b => Vector3.Distance(b.transform.position, position)).FirstOrDefault();
            if (!body) return null;
            bouncedObjects.Add(body.healthComponent);
            return body.mainHurtBox;
        }

        /// <summary>
        /// Damages only the current target: bouncesRemaining and targetsToFindPerBounce are never
        /// read, unlike the game's lightning orb, which goes on to further targets.
        /// </summary>
        public override void OnArrival() => target.healthComponent.TakeDamage(new DamageInfo
        {
            attacker = attacker, inflictor = inflictor, damage = damageValue, crit = isCrit, procCoefficient = procCoefficient,
            damageType = damageType, position = target.transform.position,
        });
    }

    public class OrbManager : MonoBehaviour
    {
        private static OrbManager current;
        public static OrbManager instance => current ? current : (current = new GameObject("OrbManager").AddComponent<OrbManager>());
        private readonly List<Orb> orbs = new List<Orb>();

        public void AddOrb(Orb orb) => orbs.Add(orb);

        /// <summary>
        /// Every queued orb lands one fixed step after AddOrb, whatever its speed or distance.
        /// </summary>
        private void FixedUpdate()
        {
            var arrived = orbs.ToArray();
            orbs.Clear();
            foreach (var orb in arrived) if (orb.target) orb.OnArrival();
        }
    }
}
