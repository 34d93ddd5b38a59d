/*
 * Moves a shuriken along its own right axis at a fixed speed and spins its visual. On trigger
 * contact it damages any EnemyHealthSystem on the collider or a parent, plays an impact sound and
 * destroys itself.
 */
using UnityEngine;
using UnityEngine.Audio;

public class ShurikenController : MonoBehaviour
{
    [Header("Gameplay")]
    [SerializeField] private int _damage = 1;
    [SerializeField] private float _speed;

    [Header("Visuals")]
    [SerializeField] private Transform _visual;
    [SerializeField] private float _rotationFrequency;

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
        // Rotates the whole transform, and the movement step follows that rotation.
        _direction = direction;
    }

    private void Update()
    {
        UpdatePosition();
        UpdateVisuals();
    }

    private void UpdatePosition()
    {
        transform.position = Utils.ComputeEulerStep(transform.position, _speed * _direction, Time.deltaTime);
    }

    [Header("Audio")]
    [SerializeField] private AudioMixerGroup _sfxMixerGroup;
    [SerializeField] private AudioClip[] _impactSounds;


    private void OnTriggerEnter2D(Collider2D other)
    {
        var healthSystem = other.GetComponentInParent<EnemyHealthSystem>();
        if(healthSystem != null)
        {
            if(healthSystem.DealDamage(_damage))
            {
                Debug.Log($"Enemy {healthSystem.gameObject.name} hit by shuriken");
            }
        }

        AudioExtension.PlaySoundAtPointRandomized(_impactSounds, _sfxMixerGroup, transform.position);
        Destroy(gameObject);
    }

    private void UpdateVisuals()
    {
        // _rotationFrequency is turns per second: 2 turns over a 0.016 s frame rotate the visual
        // 11.52 degrees. Spinning _visual rather than the root leaves the travel direction
        // untouched.
        var step = _rotationFrequency * Time.deltaTime;

        _visual.Rotate(0f, 0f, 360f * step);
    }
}
