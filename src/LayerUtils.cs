/*
 * Turns a layer name into a one-bit mask, e.g. layer 8 gives 1 << 8 = 256.
 */
using UnityEngine;

public static class LayerUtils
{
    public static int GetLayerMask(string layerName)
    {
        return 1 << LayerMask.NameToLayer(layerName);
    }
}
