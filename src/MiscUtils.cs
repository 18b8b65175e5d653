/*
 * Reports whether a world position falls inside the main camera's viewport, with its viewport x
 * and y both between 0 and 1.
 */
using UnityEngine;

public static class MiscUtils
{
    public static bool IsOnScreen(Vector3 position)
    {
        Rect r = Rect.MinMaxRect(0f, 0f, 1f, 1f);
        Vector3 p = Camera.main.WorldToViewportPoint(position);
        if (r.Contains(p))
        {
            return true;
        }
        else
        {
            return false;
        }
    }
}
