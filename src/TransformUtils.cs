/*
 * Static hierarchy helpers: recursive rotation and AssetLink deactivation, a walk up to the root,
 * a depth-first search by name, and a screen-position conversion for an orthographic camera.
 */
using UnityEngine;

public static class TransformUtils
{
    public static void SetRotationRecursively(Transform transform, Quaternion rotation)
    {
        foreach (Transform t in transform)
        {
            SetRotationRecursively(t, rotation);
        }

        transform.localRotation = rotation;
    }

    public static Transform FindParent(Transform transform)
    {
        if(transform.parent == null)
        {
            return transform;
        }

        return FindParent(transform.parent);
    }

    /// <summary>
    /// The search is depth-first: the transform itself is checked, then each child's subtree in
    /// order. The first match is returned, or null when nothing matches.
    /// </summary>
    public static Transform FindChild(Transform transform, string name)
    {
        if (transform.name == name)
        {
            return transform;
        }

        foreach (Transform t in transform)
        {
            Transform finder = FindChild(t, name);
            if(finder != null && finder.name == name)
            {
                return finder;
            }
        }

        return null;
    }

    public static Vector3 WorldSpaceToScreenSpaceOrthographic(Camera camera, Vector3 point)
    {
        Vector3 v = ((-point) - camera.transform.position);

        // With an orthographic size of 5 on a 600-pixel-high screen, one world unit spans 60
        // pixels.
        float pixelsPerUnit = (float)Screen.height / (camera.orthographicSize * 2.0f);
        float screenFactor = Screen.height / 2;

        v.x = (v.x * pixelsPerUnit) - Screen.width / 2;
        v.y = (v.y * pixelsPerUnit) - screenFactor;

        v.x = Mathf.Abs(v.x);
        v.y = Mathf.Abs(v.y);

        return v;
    }

    public static void DeactivateAssetLinksRecursively(Transform transform)
    {
        foreach (Transform t in transform)
        {
            DeactivateAssetLinksRecursively(t);
        }

        // Children are handled before their parent, and any transform whose name contains
        // AssetLink is deactivated.
        if (transform.name.Contains("AssetLink"))
        {
            transform.gameObject.active = false;
        }
    }
}
