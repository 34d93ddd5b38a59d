using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// J26: the damage types, invincibility, blocking, healing and death.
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
            Assert.True(health.DealDamage(1, DamageType.Divine));
            Assert.Equal(1, health.Health);

            health.SetInvincibility(false);
            health.Heal(5);
            Assert.Equal(3, health.Health);

            health.DealDamage(5, DamageType.Pure);
            health.DealDamage(1);
            Assert.Equal((0, 1, false), (health.Health, deaths, health.IsAlive));
        }

        [Fact]
        public void BlockingStopsOnlyBlockableDamage()
        {
            var health = Make<PlayerHealthSystem>(3);
            int blocked = 0;
            health.OnHitBlocked += () => blocked++;
            health.SetBlocking(true);

            Assert.False(health.DealDamage(1, DamageType.Normal));
            Assert.Equal((3, 1), (health.Health, blocked));

            Assert.True(health.DealDamage(1, DamageType.Unblockable));
            Assert.Equal((2, 1), (health.Health, blocked));
        }
    }
}
