/*
 * Trigger collider that passes 2D enter and exit first to C# events that carry the collider, then
 * to argument-free inspector UnityEvents.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

public class TriggerZone : MonoBehaviour
{
    [SerializeField] private UnityEvent OnTriggerEnter;
    [SerializeField] private UnityEvent OnTriggerExit;
    
    public event Action<Collider2D> OnEnter;
    public event Action<Collider2D> OnExit;
    
    // Disable the zone visual. Allows for easier placement.
    private void Awake()
    {
        // Removing the sprite at runtime keeps the zone visible only in the editor, for placement.
        var sprite = GetComponent<SpriteRenderer>();
        if(sprite != null) Destroy(sprite);
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        OnEnter?.Invoke(collision);
        OnTriggerEnter?.Invoke();
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        OnExit?.Invoke(collision);
        OnTriggerExit?.Invoke();
    }
}
