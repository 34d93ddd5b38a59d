/*
 * Plays clips in shuffle-bag order: each call draws a random clip from a working list and removes
 * it, so every clip in _audioClips plays once before the list refills. Pitch and volume are drawn
 * again on every call from the configured ranges. The chosen clip plays on one shared AudioSource.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public class PseudoRandomAudioPlayer : MonoBehaviour
{
    [Header("Random pitch")]
    [SerializeField] private float _maxPitch = 1f;
    [SerializeField] private float _minPitch = 1f;

    [Space(8)]
    [Header("Random volume")]
    [SerializeField, Min(0)] private float _maxVolume = 1f;
    [SerializeField, Min(0)] private float _minVolume = 1f;

    [SerializeField] private AudioSource _audioSource;
    [SerializeField] private AudioClip[] _audioClips;

    public AudioMixerGroup AudioMixerGroup => _audioSource.outputAudioMixerGroup;
    public AudioClip[] AudioClips => _audioClips;

    private List<AudioClip> currentAudioClips;
    

    private void Awake()
    {
        // Falls back to an AudioSource on the same object when none is assigned.
        if (_audioSource == null) _audioSource = GetComponent<AudioSource>();
    }

    // Returns the audio clip used (or null)
    private AudioClip PrepareAudioSource()
    {
        // Check/refill audio clips
        if (currentAudioClips == null || currentAudioClips.Count <= 0)
        {
            // The working list is a copy, so removals never touch the serialized array; with three
            // clips, three calls play each once and the fourth refills.
            currentAudioClips = new List<AudioClip>(_audioClips);
            if (currentAudioClips.Count <= 0)
            {
                Debug.LogError("PseudoRandomPlayer has no audio clips to play!");
                return null;
            }
        }

        // Select clip
        _currentLength = currentAudioClips.Count;
        var selectedIndex = Random.Range(0, _currentLength);
        var selectedClip = currentAudioClips[selectedIndex];

        // Prepare audiosource
        _audioSource.clip = selectedClip;
        _audioSource.pitch = Random.Range(_minPitch, _maxPitch);
        _audioSource.volume = Random.Range(_minVolume, _maxVolume);

        // Remove selection from list
        currentAudioClips.RemoveAt(selectedIndex);

        return selectedClip;
    }


    private int _currentLength;

    public void PlayOneShot()
    {
        var clip = PrepareAudioSource();
        if (clip != null)
        {
            // PlayOneShot layers the clip over whatever the source is playing, while Play replaces
            // it.
            _audioSource.PlayOneShot(clip);
        }
    }

    public void Play()
    {
        var clip = PrepareAudioSource();
        if (clip != null)
        {
            _audioSource.Play();
        }
    }

    public bool IsPlaying()
    {
        return _audioSource.isPlaying;
    }
}
