/*
 * Builds the settings menu: it loads the audio mixer from Resources, wires each volume slider to a
 * mixer parameter, restores slider values from PlayerPrefs, and saves them back when the object is
 * destroyed. The listeners are attached before the saved values are assigned, so assigning a value
 * that differs from the slider's current one fires its listener and pushes that volume into the
 * mixer.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

public class SettingsMenuView : AView
{
    [SerializeField] Button backButton;
    [SerializeField] Slider mainVolumeSlider;
    [SerializeField] Slider SFXVolumeSlider;
    [SerializeField] Slider musicVolumeSlider;

    protected override Button CancelButton => backButton;
    public override void Initialize()
    {
        //reference to the main mixer
        var mainMixer = Resources.Load("MainMixer") as AudioMixer;

        // buttons
        backButton.onClick.AddListener(() => {
            DoHide();
            UIManager.ShowLast();
        });

        backButton.onClick.AddListener(() => {
            UIManager.ButtonClickNoise();
        });

        //event listeners for the sliders
        mainVolumeSlider.onValueChanged.AddListener((float value) => {
            // Maps the linear 0..1 slider to decibels: 1 gives 0 dB, 0.5 about -6 dB, 0.1 gives
            // -20 dB, and anything below 0.0001 (which would be under -80 dB) is clamped to -80
            // dB, which also avoids Log10(0).
            float dB = value < 0.0001f ? -80f : Mathf.Log10(value) * 20f;
            mainMixer.SetFloat("MasterVolume", dB);
        });

        SFXVolumeSlider.onValueChanged.AddListener((float value) => {
            float dB = value < 0.0001f ? -80f : Mathf.Log10(value) * 20f;
            mainMixer.SetFloat("SFXVolume", dB);
        });

        musicVolumeSlider.onValueChanged.AddListener((float value) => {
            float dB = value < 0.0001f ? -80f : Mathf.Log10(value) * 20f;
            mainMixer.SetFloat("MusicVolume", dB);
        });

        // set player prefs
        mainVolumeSlider.value = PlayerPrefs.GetFloat("MasterVolume", 1f);
        SFXVolumeSlider.value = PlayerPrefs.GetFloat("SFXVolume", 1f);
        musicVolumeSlider.value = PlayerPrefs.GetFloat("MusicVolume", 1f);
    }

    private void OnDestroy()
    {
        PlayerPrefs.SetFloat("MasterVolume", mainVolumeSlider.value);
        PlayerPrefs.SetFloat("SFXVolume", SFXVolumeSlider.value);
        PlayerPrefs.SetFloat("MusicVolume", musicVolumeSlider.value);
    }
}
