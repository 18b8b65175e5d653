/*
 * Scrolls this mesh's UVs horizontally by one unit per second, writing them back to the shared
 * mesh each frame.
 */
using UnityEngine;

public class UVAnimator : MonoBehaviour {
	
	MeshFilter meshFilter;
	Mesh mesh;
	Vector2[] uvs;
	
	void Start () {
		meshFilter = GetComponent<MeshFilter>();
		mesh = meshFilter.sharedMesh;
		uvs = mesh.uv;
	}
	
	void Update () {
		for (int i = 0; i < uvs.Length; i++) {
			uvs[i].x += Time.deltaTime;
		}
		mesh.uv = uvs;
	}
}
