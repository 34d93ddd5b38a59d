/*
 * Static helpers for a sign that never returns zero, explicit Euler steps, averaging points and
 * normals, clamping a direction to an angle, running an action after a delay, and formatting a
 * time. The movement controller uses Sign, GetMoveDirection and NormalsDiffer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class Utils
{
    /// <summary>
    /// Zero maps to 1, unlike GetMoveDirection, which returns 0 for it.
    /// </summary>
    public static int Sign(float num) {
        return num < 0.0f ? -1 : 1;
    }

    public static Vector3 ComputeEulerStep(Vector3 f0, Vector3 df0_dt, float delta_t)
    {
        return f0 + delta_t * df0_dt;
    }

    public static Vector2 ComputeEulerStep(Vector2 f0, Vector2 df0_dt, float delta_t)
    {
        return f0 + delta_t * df0_dt;
    }

    public static float ComputeEulerStep(float f0, float df0_dt, float delta_t)
    {
        return f0 + delta_t * df0_dt;
    }

    /// <summary>
    /// pointCount is trusted rather than counted, so it must equal the number of points.
    /// </summary>
    public static Vector2 ComputeCentroid(IEnumerable<Vector2> points, int pointCount)
    {
        Vector2 centroid = Vector2.zero;
        foreach (Vector2 point in points)
        {
            centroid += point;
        }
        return centroid / pointCount;
    }

    public static Vector2 ComputeAverageNormal(IEnumerable<Vector2> normals)
    {
        Vector2 averageNormal = Vector2.zero;
        foreach (Vector2 normal in normals)
        {
            averageNormal += normal;
        }
        // A zero sum returns the zero vector, because Unity's normalized does that for tiny
        // vectors.
        return averageNormal.normalized;
    }

    public static float GetMoveDirection(float xDir)
    {
        if (xDir < 0.0f)
            return -1.0f;
        else if (xDir > 0.0f)
            return 1.0f;
        else
            return 0.0f;
    }

    // https://discussions.unity.com/t/reason-why-vector3-notequal-doesnt-work-consistently/667384
    public static bool NormalsDiffer(Vector2 normal1, Vector2 normal2)
    {
        // For unit normals this treats angles under about 2.56 degrees (dot > 0.999) as equal.
        return Mathf.Abs(1 - Vector2.Dot(normal1, normal2)) > 0.001;
    }

    public static Vector2 ClampDirectionByAngle(Vector2 direction, Vector2 referenceDirection, float maxAngle)
    {
        return ClampDirectionByAngle(direction, referenceDirection, maxAngle, out var _);
    }

    /// <summary>
    /// When clamped, the result is the reference direction rotated to the limit, so its length
    /// matches the reference. For a reference of up, a limit of 40 and a direction at 60 degrees,
    /// the result is up rotated by 40.
    /// </summary>
    public static Vector2 ClampDirectionByAngle(Vector2 direction, Vector2 referenceDirection, float maxAngle, out bool clamped)
    {
        clamped = false;
        float directionAngle = Vector2.SignedAngle(referenceDirection, direction);
        float clampAngle = Mathf.Clamp(directionAngle, -maxAngle, maxAngle);
        if (directionAngle == clampAngle)
            return direction;
        clamped = true;
        return Quaternion.Euler(0, 0, clampAngle) * referenceDirection;
    }

    public static void DoAfterDelayCoroutine(MonoBehaviour owner, float delay, Action action)
    {
        owner.StartCoroutine(AfterDelay(delay, action));
    }

    public static IEnumerator AfterDelay(float delay, Action action)
    {
        yield return new WaitForSeconds(delay);
        action?.Invoke();
    }

    /// <summary>
    /// Null shows a placeholder. The value 125.5 becomes "2:05.500".
    /// </summary>
    public static string FormatTime(float? time)
    {
        if (time == null) return "--:--.---";
        int minutes = (int) time / 60;
        int seconds = (int) time % 60;
        int milliseconds = (int) ((time - (int) time) * 1000);
        return string.Format("{0:D1}:{1:D2}.{2:D3}", minutes, seconds, milliseconds);
    }
}
