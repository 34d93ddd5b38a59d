/*
 * Plays one-shot sounds at a world position by creating a temporary GameObject with an
 * AudioSource, configuring it and scheduling its destruction once the clip finishes. The public
 * overloads pick a random clip from an array, randomize volume and pitch around 1, or both. All of
 * them end in the private seven-argument PlaySoundAtPoint, which logs an error and returns on a
 * null clip.
 */
using UnityEngine;
using UnityEngine.Audio;

public static class AudioExtension
{
    private static void PlaySoundAtPoint(AudioClip clip, AudioMixerGroup mixer, Vector3 position, float volume, float pitch, float maxDistance, float spatialBlend)
    {
        if(clip == null) 
        {
            Debug.LogError("Audio clip missing");
            return;
        }

        // Position is set through the object initializer before the AudioSource is added, so the
        // source plays from the requested point.
        var tempAudioSourceGameObject = new GameObject("One shot audio")
        {
            transform = { position = position }
        };
        var tempAudioSource = (AudioSource) tempAudioSourceGameObject.AddComponent(typeof(AudioSource));
        tempAudioSource.clip = clip;

        if (mixer != null)
        {
            tempAudioSource.outputAudioMixerGroup = mixer;
        }

        tempAudioSource.spatialBlend = spatialBlend;
        tempAudioSource.volume = volume;
        tempAudioSource.pitch = pitch;
        tempAudioSource.maxDistance = maxDistance;
        tempAudioSource.rolloffMode = AudioRolloffMode.Custom;
        tempAudioSource.Play();

        // Lifetime is the clip's playing length (its length over the pitch) scaled by timeScale,
        // floored at 0.01 so a paused game still gets a positive delay; a 2 s clip at pitch 1 and
        // timeScale 0.5 is destroyed after 1 s.
        Object.Destroy(tempAudioSourceGameObject, clip.length / pitch * ((Time.timeScale < 0.01f) ? 0.01f : Time.timeScale));
    }

    public static void PlaySoundAtPointRandomized(this AudioClip clip, AudioMixerGroup mixer, Vector3 position, float volumeRange = 0.05f, float pitchRange = 0.05f, float maxDistance = 40.0f, float spatialBlend = 1.0f)
    {
        // Both values are drawn uniformly around 1: the default range 0.05 gives volume and pitch
        // between 0.95 and 1.05.
        var volume = Random.Range(1f - volumeRange, 1f + volumeRange);
        var pitch = Random.Range(1f - pitchRange, 1f + pitchRange);
        PlaySoundAtPoint(clip, mixer, position, volume, pitch, maxDistance, spatialBlend);
    }

    public static void PlaySoundAtPointRandomized(AudioClip[] clips, AudioMixerGroup mixer, Vector3 position, float volumeRange = 0.05f, float pitchRange = 0.05f, float maxDistance = 40.0f, float spatialBlend = 1.0f)
    {
        // A null or empty array logs an error and plays nothing.
        if(clips == null || clips.Length == 0) 
        {
            Debug.LogError("Trying to play non existing audio");
            return;
        }
        // Integer Random.Range excludes its upper bound, so the index runs from 0 to Length minus
        // 1.
        PlaySoundAtPointRandomized(clips[Random.Range(0, clips.Length)], mixer, position, volumeRange, pitchRange, maxDistance, spatialBlend);
    }  

    public static void PlaySoundAtPoint(AudioClip clip, AudioMixerGroup mixer, Vector3 position, float volume = 1.0f, float maxDistance = 40.0f, float spatialBlend = 1.0f)
    {
        // Passes pitch 1, so the clip plays at normal speed and its lifetime is unchanged.
        PlaySoundAtPoint(clip, mixer, position, volume, 1f, maxDistance, spatialBlend);
    }

    public static void PlaySoundAtPoint(AudioClip[] clips, AudioMixerGroup mixer, Vector3 position, float volume = 1.0f, float maxDistance = 40.0f, float spatialBlend = 1.0f)
    {
        if (clips == null || clips.Length == 0)
        {
            Debug.LogError("Trying to play non existing audio");
            return;
        }
        PlaySoundAtPoint(clips[Random.Range(0, clips.Length)], mixer, position, volume, maxDistance, spatialBlend);
    }

    
}
