/*
 * Helpers that spawn an effect prefab and destroy it when it finishes, returning null for a null
 * prefab. Particle prefabs are played, then destroyed after their main duration. VFX Graph prefabs
 * get an optional setup callback before Play. A coroutine then waits for particles to appear and
 * then for all of them to die before destroying the object.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.VFX;

public static class Particles
{
    public static GameObject CreateOneShotParticles(GameObject particlePrefab, Vector3 position, Quaternion rotation,
        Transform parent = null)
    {
        if (particlePrefab == null) return null;

        var spawnedObj = GameObject.Instantiate(particlePrefab, position, rotation, parent);
        if (spawnedObj != null)
        {
            var particles = spawnedObj.GetComponent<ParticleSystem>();
            particles.Play();
            GameObject.Destroy(spawnedObj, particles.main.duration);
        }

        return spawnedObj;
    }

    public static GameObject CreateOneShotVfxGraph(GameObject vfxGraphPrefab, Vector3 position, Quaternion rotation,
        Transform parent = null, Action<VisualEffect> beforePlay = null)
    {
        if (vfxGraphPrefab == null) return null;

        var spawnedObj = GameObject.Instantiate(vfxGraphPrefab, position, rotation, parent);
        if (spawnedObj != null)
        {
            var vfx = spawnedObj.GetComponent<VisualEffect>();
            beforePlay?.Invoke(vfx);
            vfx.Play();
            // The prefab must carry a MonoBehaviour to host the coroutine.
            spawnedObj.GetComponent<MonoBehaviour>().StartCoroutine(DestroyWhenFinished(spawnedObj, vfx));
        }

        return spawnedObj;
    }

    private static IEnumerator DestroyWhenFinished(GameObject obj, VisualEffect vfx)
    {
        // Waiting for a first particle stops the object from being destroyed before spawning
        // starts, while the count is still 0.
        yield return new WaitUntil(() => vfx.aliveParticleCount > 0);
        yield return new WaitUntil(() => vfx.aliveParticleCount == 0);
        GameObject.Destroy(obj);
    }
}
