/*
 * Checks HealthSystem on its own, outside any level: what each damage type does against
 * invincibility, that healing is capped at maximum health, and that death is reported once. Make
 * puts the component on a new object with its private _maxHealth set, and the test counts the hit
 * and death events.
 */
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The damage types, invincibility, healing and death.
    /// </summary>
    public class HealthTests : GameTest
    {
        private static T Make<T>(int maxHealth) where T : HealthSystem =>
            Host.Add<T>(new GameObject("Target"), ("_maxHealth", maxHealth));

        [Fact]
        public void DamageTypesInvincibilityHealingAndDeath()
        {
            var health = Make<HealthSystem>(3);
            int hits = 0, deaths = 0;
            health.OnHitReceived += () => hits++;
            health.OnDeathEvent += () => deaths++;

            Assert.True(health.DealDamage(1));
            Assert.Equal((2, 1), (health.Health, hits));

            health.SetInvincibility(true);
            Assert.False(health.DealDamage(1, DamageType.Normal));
            Assert.False(health.DealDamage(1, DamageType.Pure));
            // Invincibility rejects Normal and Pure damage, but Divine damage still lands and
            // returns true.
            Assert.True(health.DealDamage(1, DamageType.Divine));
            Assert.Equal(1, health.Health);

            health.SetInvincibility(false);
            health.Heal(5);
            // Healing 5 from 1 stops at the maximum of 3.
            Assert.Equal(3, health.Health);

            health.DealDamage(5, DamageType.Pure);
            health.DealDamage(1);
            // Pure 5 damage from 3 leaves health at 0, not below, and the extra hit on a dead
            // target leaves the death count at 1.
            Assert.Equal((0, 1, false), (health.Health, deaths, health.IsAlive));
        }
    }
}
