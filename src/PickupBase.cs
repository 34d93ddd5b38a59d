using System;
using UnityEngine;
using UnityEngine.Audio;

public class PickupBase : MonoBehaviour
{
    [Header("Audio")]
    [SerializeField] private AudioClip[] _pickupSound;
    [SerializeField] private AudioMixerGroup _sfxMixerGroup;

    public event Action<Collider2D> OnPickupEvent;

    private bool _pickedUp;

    /// <summary>
    /// Any trigger collider picks it up, once; listeners run before the object is destroyed.
    /// </summary>
    private void OnTriggerEnter2D(Collider2D other)
    {
        if (_pickedUp) return;
        _pickedUp = true;
        OnPickupEvent?.Invoke(other);
        
        AudioExtension.PlaySoundAtPointRandomized(_pickupSound, _sfxMixerGroup, transform.position, 0.05f, 0.05f, 40f, 1f);
        // Destroy is deferred to the end of the frame, so the name is still readable in the log.
        Destroy(gameObject);
        Debug.Log($"{gameObject.name} Picked up");
    }
}
