/*
 * Stretches a bar across the GUI camera's view and scrolls its texture with the player's highest
 * height. It also reports when the player climbs past the latest checkpoint.
 */
using UnityEngine;

public class GUIProgressionBar : PlayfieldComponent
{
    private Material material;

    private float previousHeight;
    private float checkpointPosition = Mathf.Infinity;

    //-----------------------------------------

    private void Start()
    {
        base.Start();

        // Twice the world x of the viewport's right edge, which spans the view when the camera is
        // centred on x 0.
        float theWidth = GameObject.Find("GUICamera").camera.ViewportToWorldPoint(Vector3.right).x * 2f;
        ourTransform.localScale = new Vector3(theWidth, ourTransform.localScale.y, ourTransform.localScale.z);
        material = renderer.material;

        Subscribe("Game", "CheckpointWasRecalculated", CheckpointChanged);
    }

    private void CheckpointChanged(Subscription sub)
    {
        checkpointPosition = sub.data[0].Read<float>();
    }

    //-----------------------------------------

    private void Update()
    {
        float height = BlackBoard.Read<Vector3>("Player", "Position").y;
        height = Mathf.Max(height, previousHeight);
        previousHeight = height;
        // Example: a height of 350 gives 150 / 200, which is a texture offset of -0.75.
        float offset = (height % 200) / 200 ;

        // The checkpoint starts at infinity, so nothing is sent until a position arrives. After
        // that the message repeats every frame while the player is above it.
        if ((int)height != 0 && height > checkpointPosition)
           this.SendMessage("Player", "PlayerReachedCheckpoint", (int)height);
        
        material.SetVector("_UVOffset", new Vector4(-offset, 0, 0, 0));
        // HACK
        if ((int)height % 100 == 0)
            previousHeight = 1;
    }
}
