/*
 * Shows one cell of a sprite sheet by rewriting a mesh's UVs as their original values plus an
 * offset. A MeshFilter's shared mesh is edited in place, while a SkinnedMeshRenderer gets its own
 * copy of the mesh, assigned back so only that renderer changes. The cell size comes from the UV
 * bounds, and SetFrame reads frame numbers row by row across the sheet.
 */
using System;
using UnityEngine;
[System.Serializable]
public class UVSpriteAnimator
{
    public Transform ourTransform;
    public MeshFilter meshFilter;
    public Mesh mesh;
    public Vector2[] uvsOriginal;
    public Vector2[] uvs;
    public Vector2 origin;
    public Vector2 size;
    int i = 0;
    int length;
    int verticalIndex = 0;

    Vector2 offset = Vector2.zero;


    public UVSpriteAnimator(Transform transform)
    {
        ourTransform = transform;

        meshFilter = ourTransform.GetComponent<MeshFilter>();

        if (meshFilter == null)
        {
            SkinnedMeshRenderer mr = ourTransform.GetComponent<SkinnedMeshRenderer>();
            
            if (mr != null)
            {
                mesh = (Mesh)UnityEngine.Object.Instantiate(mr.sharedMesh);
                mr.sharedMesh = mesh;
            }

            

        }
        else
        {
            mesh = meshFilter.sharedMesh;
        }

        // uvsOriginal keeps the base UVs, so each SetFrame offsets from them instead of adding
        // offsets on top of earlier ones.
        uvsOriginal = mesh.uv;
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

            // size.y comes out negative, so higher rows move down the texture.
            size.x = size.x - origin.x;
            size.y = size.y - origin.y;

            verticalIndex = 0;
            currentFrame = 0;
    }



    int currentFrame = 0;
    

    public void SetFrame(int frameNumber)
    {


        int uvIndex = 0;
       // Columns per row are (int)(1/size.x): with a size.x of 0.25 there are 4, so frame 6 is
       // column 2 on row 1; with 0.3 the cast gives 3.
       offset.x = size.x * (frameNumber % (int)(1.0f / size.x));

        verticalIndex = Mathf.FloorToInt(frameNumber / (int)(1.0f / size.x));
        offset.y = size.y * verticalIndex;

        for (uvIndex = 0; uvIndex < length; uvIndex++)
        {
            uvs[uvIndex] = uvsOriginal[uvIndex] + offset;
        }

        mesh.uv = uvs;

        currentFrame = frameNumber;

    }
    public void SetVerticalIndex(int index)
    {
        verticalIndex = index;
        // SetFrame takes the row from the frame number, so the current column is moved to that row.
        int columns = (int)(1.0f / size.x);
        SetFrame(currentFrame % columns + verticalIndex * columns);
    }

}
