/*
 * Flies an arrow along its own right axis at a fixed speed each frame. On trigger contact it
 * damages any HealthSystem on the collider or a parent, plays a random impact sound and destroys
 * itself.
 */
using UnityEngine;
using UnityEngine.Audio;

public class ArrowController : MonoBehaviour
{
    [Header("Gameplay")]
    [SerializeField] private float _speed;
    [SerializeField] private int _damage = 1;

    [Header("Audio")]
    [SerializeField] private AudioClip[] _impactSounds;
    [SerializeField] private AudioMixerGroup _sfxMixerGroup;

    private void Update()
    {
        transform.position = Utils.ComputeEulerStep(transform.position, _speed * _direction, Time.deltaTime);
    }

    /// <summary>
    /// Direction is the transform's right axis, so setting it rotates the arrow to face where it
    /// flies.
    /// </summary>
    private Vector3 _direction
    {
        get
        {
            return transform.right;
        }
        set
        {
            transform.right = value;
        }
    }

    public void SetDirection(Vector3 direction)
    {
        _direction = direction;
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        HealthSystem healthSystem = other.GetComponentInParent<HealthSystem>();
        if (healthSystem != null)
        {
            if (healthSystem.DealDamage(_damage))
            {
                Debug.Log("Player hit by an arrow");
            }
        }

        AudioExtension.PlaySoundAtPointRandomized(_impactSounds, _sfxMixerGroup, transform.position);
        // The arrow is destroyed on any trigger contact, whether or not a HealthSystem was found.
        Destroy(gameObject);
    }
}
