/*
 * Selects a sprite cell by writing a _UVOffset vector to the renderer's shared material instead of
 * editing mesh UVs, so every renderer using that material shows the same cell. The constructor
 * measures one cell from the mesh UV bounds. SetFrame sets the column, and SetVerticalIndex sets
 * the row while keeping the column.
 */
using System;
using UnityEngine;
[System.Serializable]
public class ShaderUVSpriteAnimator
{
    public Transform ourTransform;
    public MeshFilter meshFilter;
    public Mesh mesh;

    private Material material;
    public Vector2[] uvsOriginal;
    public Vector2[] uvs;
    public Vector2 origin;
    public Vector2 size;
    int i = 0;
    int length;
    int verticalIndex = 0;

    Vector2 offset = Vector2.zero;


    public ShaderUVSpriteAnimator(Transform transform)
    {
        ourTransform = transform;

        SkinnedMeshRenderer renderer = ourTransform.GetComponent<SkinnedMeshRenderer>();

        mesh = renderer.sharedMesh;
        material = renderer.sharedMaterial;
        

        uvs = mesh.uv;
        length = uvs.Length;

        origin.x = float.MaxValue;
        origin.y = float.MinValue;
        
        size.x = float.MinValue;
        size.y = float.MaxValue;
       
        foreach (Vector2 v in uvs)
        {
            origin.x = Mathf.Min(origin.x, v.x);
            origin.y = Mathf.Max(origin.y, v.y);

            size.x = Mathf.Max(size.x, v.x);
            size.y = Mathf.Min(size.y, v.y);
        }

        // size.x is positive and size.y negative, so rows step down the texture. UVs spanning u
        // 0–0.25 and v 0.75–1 give size (0.25, -0.25), and column 2 on row 1 gives an offset of
        // (0.5, -0.25).
        size.x = size.x - origin.x;
        size.y = size.y - origin.y;

        verticalIndex = 0;
        currentFrame = 0;
    }


    int currentFrame = 0;
    

    public void SetFrame(int frameNumber)
    {
        offset.x = size.x * frameNumber;
        offset.y = size.y * verticalIndex;
       material.SetVector("_UVOffset", offset);
        currentFrame = frameNumber;

    }

    public void SetVerticalIndex(int index)
    {
        verticalIndex = index;
        SetFrame(currentFrame);
    }

}
