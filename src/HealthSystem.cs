/*
 * Integer health component whose Health setter clamps the value and raises the hit, death, heal
 * and change events. Damage goes through DealDamage, which applies Divine damage always and Pure
 * damage unless invincible. Any other type lands only when the component is not invincible and
 * DealDamage_Implementation, which subclasses can override, returns true. Hit and death sounds
 * play through the virtual OnHit and OnDeath.
 */
using UnityEngine;

public class HealthSystem : MonoBehaviour
{
    [Header("Health settings")]
    [SerializeField][Min(1)] private int _maxHealth = 1;
    [Space(8)]
    [Header("Info display")]
    [SerializeField] [DisplayOnly] private int _health = 1;
    [SerializeField] [DisplayOnly] private bool _alive = true;
    [SerializeField] [DisplayOnly] private bool _invincible;

    [Header("Audio")]
    [SerializeField] protected UnityEngine.Audio.AudioMixerGroup sfxMixerGroup;
    [SerializeField] protected AudioClip[] onHitSounds, onDeathSounds;

    public void SetMaxHealth(int maxHealth)
    {
        // Does not change current health; a later heal clamps to the new maximum.
        _maxHealth = maxHealth;
    }

    public int MaxHealth => _maxHealth;
    public bool IsAlive => _alive;
    public bool IsDead => !_alive;
    public bool IsInvincible => _invincible;

    public void SetInvincibility(bool invincible)
    {
        _invincible = invincible;
    }

    public event System.Action OnDeathEvent;
    public event System.Action OnHitReceived;
    public event System.Action OnHealReceived;
    public event System.Action<int> OnHealthChanged;

    public int Health
    {
        get => _health;
        protected set
        {
            // Setting the same value does nothing and raises no event.
            if (value < _health)
            {
                // Example: at health 3, 5 damage sets 0 and fires death once; further damage keeps
                // 0 and raises only OnHealthChanged.
                if (value <= 0)
                {
                    _health = 0;
                    if (IsAlive)
                    {
                        _alive = false;
                        OnDeath();
                        OnDeathEvent?.Invoke();
                    }
                }
                else
                {
                    _health = value;
                    OnHit();
                    OnHitReceived?.Invoke();

                }
                OnHealthChanged?.Invoke(_health);
            }
            else if (value > _health)
            {
                // Example: at health 2 with max 3, a heal of 5 gives 3. OnHealReceived fires even
                // when health is already at max, and healing leaves _alive unchanged.
                if (value > _maxHealth)
                    _health = _maxHealth;
                else
                    _health = value;
                OnHealReceived?.Invoke();
                OnHealthChanged?.Invoke(_health);
            }
        }
    }
    protected virtual void OnHit()
    {
        AudioExtension.PlaySoundAtPointRandomized(onHitSounds, sfxMixerGroup, transform.position);
    }

    protected virtual void OnDeath()
    {
        AudioExtension.PlaySoundAtPointRandomized(onDeathSounds, sfxMixerGroup, transform.position);
    }

    protected virtual void Awake()
    {
        _health = _maxHealth;
    }

    /// <returns>True if the damage is dealt, otherwise False. If damage is dealt, you can disable all your damage source dealers</returns>
    public bool DealDamage(int damage, DamageType damageType = DamageType.Normal)
    {
        // && binds tighter than ||, so Divine always lands, even when invincible. Pure lands
        // unless the component is invincible; otherwise it falls to the check below, which returns
        // false.
        if (damageType == DamageType.Divine || damageType == DamageType.Pure && !IsInvincible)
        {
            Health -= damage;
            return true;
        }
        return !IsInvincible && DealDamage_Implementation(damage, damageType);
    }

    protected virtual bool DealDamage_Implementation(int damage, DamageType damageType = DamageType.Normal)
    {
        Health -= damage;
        return true;
    }

    /// <returns>True if the heal is not blocked or if it is healed succesfully, otherwise False.</returns>
    public virtual bool Heal(int healthRestoration)
    {
        Health += healthRestoration;
        return true;
    }

}
