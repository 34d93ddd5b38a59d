/*
 * Health display built from stroke images. It subscribes to the player's HealthSystem, shows one
 * foreground stroke per health point and flashes the background strokes toward a warning color on
 * each hit.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HealthPointsUI : MonoBehaviour
{
    public List<Image> bgStrokes; // Assign your bg images
    public List<Image> fgStrokes; // Assign your fg images
    public float pulseDuration = 0.8f; // How long red lingers

    public Color bgBaseColor; // Set in inspector
    public Color bgWarnColor; // Set in inspector

    public void Initialize(GameObject player)
    {
        var healthSystem = player.GetComponentInChildren<HealthSystem>();
        healthSystem.OnHealthChanged += UpdateHP;
        healthSystem.OnHitReceived += SignalDamageTaken;
        UpdateHP(healthSystem.Health);
    }

    public void UpdateHP(int newHP)
    {
        // Strokes below newHP stay on. For example, 5 strokes with newHP 3 show indices 0–2 and
        // hide 3–4; newHP 0 hides them all.
        for (int i = 0; i < fgStrokes.Count; i++)
        {
            if (i >= newHP)
            {
                fgStrokes[i].enabled = false;
            }
            else
            {
                fgStrokes[i].enabled = true;
            }
        }
    }
    
    public void SignalDamageTaken()
    {
        // Stopping the running pulse lets a new hit restart the flash from the base color instead
        // of running two pulses at once.
        StopAllCoroutines();
        StartCoroutine(PulseRed());
    }

    private IEnumerator PulseRed()
    {
        float time = 0f;
        while (time < pulseDuration)
        {
            time += Time.deltaTime;
            // With pulseDuration 0.8 the half period is 0.4 s: t reaches 1 (full warning color) at
            // 0.4 s and returns to 0 at 0.8 s.
            float t = Mathf.PingPong(time / (pulseDuration / 2f), 1f);
            foreach (var bgStroke in bgStrokes)
            {
                bgStroke.color = Color.Lerp(bgBaseColor, bgWarnColor, t);
            }

            yield return null;
        }

        foreach (var bgStroke in bgStrokes)
        {
            bgStroke.color = bgBaseColor;
        }
    }
}
