using UnityEngine;

/// <summary>
/// Moves object to desired screen position which is transformed to world coordinates
/// - useful for mobile ads etc...
/// </summary>
public class GUIScreenPositionToWorldPosition : MonoBehaviour
{
    // interval compared to what its moved to
    private Vector3 offset;
    // which object its moved with
    public Transform anchor;
    public bool isFollowingAnchor;

    //-----------------------------------------

    private void Start()
    {
        // Keeps the start offset to the anchor and then places the object at the world position of
        // that point's viewport position.
        offset = transform.position - anchor.position;
        transform.position = Camera.main.ViewportToWorldPoint(Camera.main.WorldToViewportPoint(anchor.position + offset));
    }

    //-----------------------------------------

    private void Update()
    {
        if (isFollowingAnchor)
            transform.position = Camera.main.ViewportToWorldPoint(Camera.main.WorldToViewportPoint(anchor.position + offset));
    }
}
