/*
 * Sizes a background plane to fill the background camera, picks the chapter's texture and camera
 * size, and scrolls the texture with this object's position. Start does the one-time sizing and
 * chapter choice. Update feeds the position, divided by 500, into the shader vector _UVOffset1.
 * OnDestroy destroys the material instance that accessing renderer.material creates.
 */
using UnityEngine;

public class ParallaxBackground : GameScript
{
    public Renderer renderer;
    public float[] backgroundCameraSizes;
    public Texture[] worldTextures;
    public Camera backgroundCamera;

    private void Start()
    {
        float orthoAspectRatio = this.backgroundCamera.aspect;
        float orthoSize = this.backgroundCamera.orthographicSize;
        float normalPixelsWidth = Screen.width;
        float normalPixelsHeight = Screen.height;

        float halfOrthoSizeAspectPixels = normalPixelsHeight * orthoAspectRatio / 2;
        float originalPlaneSize = (orthoAspectRatio * orthoSize) / 10;

        float newScaleX = normalPixelsWidth / halfOrthoSizeAspectPixels * originalPlaneSize + 0.01f; // 0.01f extra for shakes
        float newScaleZ = normalPixelsHeight / halfOrthoSizeAspectPixels * originalPlaneSize + 0.01f; // 0.01f extra for shakes

        this.renderer.transform.localScale = new Vector3(newScaleX, 1.0f, newScaleZ);

        Vector2 uv = this.renderer.material.mainTextureScale;
        uv.x *= orthoAspectRatio;
        renderer.material.mainTextureScale = uv;

        // The BlackBoard chapter starts at 1 and is turned into an array index, then clamped to
        // the texture array. For example, chapter 0 gives index 0, and an index past the last
        // texture uses the last one.
        int chapter = BlackBoard.Read<int>("Game", "Chapter") - 1;

        if (chapter < 0)
        {
            chapter = 0;
        }

        if (chapter >= this.worldTextures.Length - 1)
        {
            chapter = this.worldTextures.Length - 1;
        }

        this.renderer.material.mainTexture = this.worldTextures[chapter];
        this.backgroundCamera.orthographicSize = this.backgroundCameraSizes[chapter];
    }

    private void Update()
    {
        Vector2 position = this.transform.position;
        this.renderer.material.SetVector("_UVOffset1", position / 500);
    }

    private void OnDestroy()
    {
        if (this.renderer != null)
        {
            if (this.renderer.material != null)
            {
                Destroy(this.renderer.material);
            }
        }
    }
}
