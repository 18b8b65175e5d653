/*
 * Floors x and y down to hundredths, e.g. 1.237 becomes 1.23; z is left unchanged.
 */
using UnityEngine;

public static class PixelUtils
{
    public static Vector3 Floor(Vector3 v)
    {
        v.x = Mathf.FloorToInt(v.x * 100) / 100f;
        v.y = Mathf.FloorToInt(v.y * 100) / 100f;
        return v;
    }
}
