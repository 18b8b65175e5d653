/*
 * Scales a distance by the smoothed frame time and caps the result at 3.
 */
using UnityEngine;

public static class TimerUtils
{
    public static float GetDelayFromDistance(float distance)
    {
        return Mathf.Min(3.0f, Time.smoothDeltaTime * distance);
    }
}
