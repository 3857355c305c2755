// Stand-in for the game's projectiles (RoR2.Projectile): the components that a projectile prefab
// carries, as plain settings, and a manager that spawns a live copy with its owner and damage.
// Projectiles don't fly here.
using UnityEngine;
using UnityEngine.Events;

namespace RoR2.Projectile
{
    public class ProjectileController : MonoBehaviour
    {
        public GameObject ghostPrefab, owner;
    }

    public class ProjectileDamage : MonoBehaviour
    {
        public float damage, force;
        public bool crit;
        public DamageType damageType;
        public DamageColorIndex damageColorIndex;
    }

    public class ProjectileOverlapAttack : MonoBehaviour
    {
        public float damageCoefficient = 1f, fireFrequency = 60f, overlapProcCoefficient = 1f;
        public UnityEvent onServerHit = new UnityEvent();
    }

    public class ProjectileImpactExplosion : MonoBehaviour
    {
        public float blastRadius = 8f, blastProcCoefficient = 1f;
        public BlastAttack.FalloffModel falloffModel = BlastAttack.FalloffModel.Linear;
        public GameObject impactEffect;
    }

    public class ProjectileSimple : MonoBehaviour
    {
        public float desiredForwardSpeed, lifetime = 5f;
        public bool updateAfterFiring, enableVelocityOverLifetime;
        public AnimationCurve velocityOverLifetime;
    }

    public class ProjectileStickOnImpact : MonoBehaviour
    {
        public Object stickParticleSystem;
        public bool ignoreWorld, ignoreCharacters, alignNormals;
        public UnityEvent stickEvent;
    }

    public class PhysicsImpactSpeedModifier : MonoBehaviour
    {
        public float normalSpeedModifier, perpendicularSpeedModifier;
    }

    public class ProjectileTargetComponent : MonoBehaviour { }

    public class ProjectileSteerTowardTarget : MonoBehaviour
    {
        public bool yAxisOnly;
        public float rotationSpeed;
    }

    public class ProjectileDirectionalTargetFinder : MonoBehaviour
    {
        public float lookCone, lookRange, targetSearchInterval, flierAltitudeTolerance;
        public bool onlySearchIfNoTarget, allowTargetLoss, testLoS, ignoreAir;
        public UnityEvent onNewTargetFound = new UnityEvent(), onTargetLost = new UnityEvent();
    }

    public class ProjectileProximityBeamController : MonoBehaviour
    {
        public int attackFireCount, bounces;
        public float attackInterval, attackRange, listClearInterval, minAngleFilter, maxAngleFilter, procCoefficient, damageCoefficient;
        public Orbs.LightningOrb.LightningType lightningType;
    }

    public class ProjectileManager
    {
        public static readonly ProjectileManager instance = new ProjectileManager();

        /// <summary>
        /// Creates the copy with Object.Instantiate in the local scene and fills in only the owner
        /// and damage fields, whereas the game's manager spawns the projectile through the network.
        /// </summary>
        public void FireProjectile(GameObject prefab, Vector3 position, Quaternion rotation, GameObject owner, float damage, float force, bool crit,
            DamageColorIndex damageColorIndex = DamageColorIndex.Default)
        {
            var projectile = Object.Instantiate(prefab, position, rotation);
            projectile.GetComponent<ProjectileController>().owner = owner;
            var projectileDamage = projectile.GetComponent<ProjectileDamage>();
            projectileDamage.damage = damage;
            projectileDamage.force = force;
            projectileDamage.crit = crit;
            projectileDamage.damageColorIndex = damageColorIndex;
        }
    }
}
