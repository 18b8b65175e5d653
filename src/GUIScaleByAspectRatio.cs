using UnityEngine;

/// <summary>
/// Scales elements made for landscape screens
/// - x axis is scaled by the screen's height to width ratio
/// </summary>
[ExecuteInEditMode]
public class GUIScaleByAspectRatio : MonoBehaviour
{
    private void Awake()
    {
        SetScale();
    }

    // NOTE: useful for testing purposes
    private void Update()
    {
        // Keeps the editor preview updated while not playing; at runtime the scale is only set in
        // Awake.
        if (!Application.isEditor)
            return;

        if (Application.isPlaying)
            return;

        SetScale();
    }

    private void SetScale()
    {
        float scale = (float)Screen.height / Screen.width;
        transform.localScale = new Vector3(scale, 1, 1);
    }

}
