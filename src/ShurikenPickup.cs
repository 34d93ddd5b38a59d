/*
 * Pickup that adds _shurikenAmount shurikens to the PlayerCombatController above the collider that
 * took it, and shows the amount only when it is more than one.
 */
using TMPro;
using UnityEngine;

public class ShurikenPickup : PickupBase
{
    [SerializeField] private int _shurikenAmount = 1;
    [SerializeField] private TMP_Text _shurikenAmountText;

    /// <summary>
    /// Refreshes the label in the editor when the amount changes.
    /// </summary>
    private void OnValidate()
    {
        UpdateShurikenAmountText();
    }
    
    private void Start()
    {
        UpdateShurikenAmountText();
        OnPickupEvent += OnShurikenPickup;
    }

    private void UpdateShurikenAmountText()
    {
        _shurikenAmountText.text = _shurikenAmount.ToString();
        _shurikenAmountText.enabled = _shurikenAmount > 1;
    }

    private void OnShurikenPickup(Collider2D other)
    {
        var playerCombatController = other.GetComponentInParent<PlayerCombatController>();
        // Other colliders still use up the pickup but add nothing.
        if (playerCombatController != null)
        {
            playerCombatController.AddShuriken(_shurikenAmount);
        }
    }
}
