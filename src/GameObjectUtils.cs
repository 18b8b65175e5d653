/*
 * Static helpers that apply a layer or a material to a whole hierarchy, visiting children before
 * their parent. Two more helpers set the enabled state of an array of renderers or the active
 * state of an array of objects.
 */
using UnityEngine;

public static class GameObjectUtils
{
    public static void SetLayerRecursively(GameObject gameObject, string layerName)
    {
        foreach (Transform child in gameObject.transform)
        {
            SetLayerRecursively(child.gameObject, layerName);
        }
        gameObject.layer = LayerMask.NameToLayer(layerName);
    }

    public static void SetMaterialRecursively(GameObject gameObject, Material material)
    {
        foreach (Transform child in gameObject.transform)
        {
            SetMaterialRecursively(child.gameObject, material);
        }

        if (gameObject.renderer)
        {
            // sharedMaterial changes the assignment for the renderer itself without creating a
            // per-object material instance.
            gameObject.renderer.sharedMaterial = material;
        }
    }

    public static void SetRenderersInArray(MeshRenderer[] rends, bool state)
    {
        for (int i = 0; i < rends.Length; i++)
        {
            rends[i].enabled = state;
        }
    }

    public static void SetActiveInArray(GameObject[] objs, bool state)
    {
        for (int i = 0; i < objs.Length; i++)
        {
            objs[i].active = state;
        }
    }
}
