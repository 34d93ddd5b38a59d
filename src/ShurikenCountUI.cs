/*
 * Shows the player's shuriken ammo as a number and a fanned stack of icons, and flashes the bottom
 * icon and brush stroke gold on a gain or red on an empty throw. Initialize subscribes to the
 * combat controller's events. On an amount change SignalAddShuriken runs before
 * UpdateShurikenCount, so it compares the new count against the icons still shown for the old
 * count. Only one pulse runs at a time, since starting one stops all coroutines on this component.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/**
 * Contains the required logic for exposing Shuriken UI.
 * This has an image container, ammo count text, and prefab image reference for Shurikens.
 * To match the current Shuriken container's maximum capacity, a stack of the Shurikens
 * is used for container capacity and to reduce instantiations since only one element must be
 * inserted or removed per instant.
 */
public class ShurikenCountUI : MonoBehaviour
{
    [SerializeField] public RectTransform shurikenRoot;
    [SerializeField] public Image bottomShurikenImg;

    [SerializeField] public Color shurikenBaseColor;
    [SerializeField] public Color shurikenWarnColor;
    [SerializeField] public Color shurikenAddColor;
    
    [SerializeField] public Image brushStrokeImg;
    [SerializeField] public Color brushStrokeBaseColor;
    [SerializeField] public Color brushStrokeWarnColor;
    [SerializeField] public Color brushStrokeAddColor;
    
    [SerializeField] public TMP_Text shurikenCountText;
    [SerializeField] public GameObject shurikenImgPrefab;
    [SerializeField] public float pulseDuration = 0.8f;

    // stack of displayed shurikens.
    private Stack<GameObject> shurikens;

    public void Initialize( GameObject player )
    {
        PlayerCombatController p = player.GetComponentInChildren<PlayerCombatController>();
        p.OnShurikenAmountChange += SignalAddShuriken;
        p.OnShurikenAmountChange += UpdateShurikenCount;
        p.OnShurikensEmptyThrowAttempt += SignalEmptyShurikens;
        
        // The stack keeps icons in creation order, so Pop removes the most recently added, most
        // rotated icon.
        shurikens = new Stack<GameObject>();
        
        UpdateShurikenCount(p.ShurikenAmount);
    }

    public void SignalEmptyShurikens() {
        StopAllCoroutines();
        StartCoroutine(PulseRed());
    }

    public void SignalAddShuriken(int newCount) {
        // A count that did not rise, such as 3 to 2 or 3 to 3, gets no pulse.
        if (newCount <= shurikens.Count)
        {
            return;
        }
        StopAllCoroutines();
        StartCoroutine(PulseGold());
    }

    private IEnumerator PulseRed()
    {
        float time = 0f;
        while (time < pulseDuration)
        {
            time += Time.deltaTime;
            // PingPong over half the duration rises from 0 to 1 and falls back, so with 0.8 s t
            // reaches 1 at 0.4 s and returns toward 0 at 0.8 s.
            float t = Mathf.PingPong(time / (pulseDuration / 2f), 1f);
            bottomShurikenImg.color = Color.Lerp(shurikenBaseColor, shurikenWarnColor, t);
            brushStrokeImg.color = Color.Lerp(brushStrokeBaseColor, brushStrokeWarnColor, t);
            yield return null;
        }
        // Snaps to the base colors, since the last step can stop short of t = 0.
        bottomShurikenImg.color = shurikenBaseColor;
        brushStrokeImg.color = brushStrokeBaseColor;
    }
    
    private IEnumerator PulseGold()
    {
        float time = 0f;
        while (time < pulseDuration)
        {
            time += Time.deltaTime;
            float t = Mathf.PingPong(time / (pulseDuration / 2f), 1f);
            bottomShurikenImg.color = Color.Lerp(shurikenBaseColor, shurikenAddColor, t);
            brushStrokeImg.color = Color.Lerp(brushStrokeBaseColor, brushStrokeAddColor, t);
            yield return null;
        }
        bottomShurikenImg.color = shurikenBaseColor;
        brushStrokeImg.color = brushStrokeBaseColor;
    }

    /**
     * Updates Shuriken UI by updating ammo count text and adding / removing 
     * Shuriken images.
     */
    public void UpdateShurikenCount(int newCount) {
        shurikenCountText.text = newCount.ToString();

        // If the root's child count no longer matches the stack, the icons are rebuilt from
        // scratch.
        if (shurikens.Count != shurikenRoot.childCount)
        {
            foreach (Transform child in shurikenRoot) {
                Destroy(child.gameObject);
            }
            shurikens.Clear();
        }

        while (shurikens.Count != newCount) {
            if(shurikens.Count > newCount)
                Destroy(shurikens.Pop());
            else
            {
                GameObject temp = Instantiate(shurikenImgPrefab, shurikenRoot);
                // Each new icon is rotated 12 degrees more than the one below it, so the fourth
                // icon pushed (Count 3) gets 36 degrees.
                temp.transform.rotation = Quaternion.Euler(0, 0, shurikens.Count*12);
                shurikens.Push(temp);
            }
        }
    }
}
