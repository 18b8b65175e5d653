// Stand-in for the Vectrosity plug-in (lines drawn as meshes): the calls the scripts make, written from
// their callers. Nothing is drawn; a line keeps what a drawing would use, and its points are the very
// array it was given, so writing into that array moves the line.
using UnityEngine;

public class VectorLine {
	public string name;
	public Vector3[] points3;
	public Material material;
	public float lineWidth;
	public LineType lineType;
	public Joins joins;
	public float textureScale;
	public bool active = true;
	public GameObject vectorObject;

	public VectorLine (string name, Vector3[] points, Material material, float width)
		: this(name, points, material, width, LineType.Discrete, Joins.None) {}

	public VectorLine (string name, Vector3[] points, Material material, float width, LineType lineType, Joins joins) {
		this.name = name;
		points3 = points;
		this.material = material;
		lineWidth = width;
		this.lineType = lineType;
		this.joins = joins;
		vectorObject = new GameObject(name);
	}

	/// <summary>
	/// Frees the line's mesh; with no mesh made there is nothing to free.
	/// </summary>
	public void DestroyMeshes () {}
}

public static class Vector {

	/// <summary>
	/// Would rebuild the line's mesh from points3 in world space; nothing is drawn here.
	/// </summary>
	public static void DrawLine3D (VectorLine line) {}

	/// <summary>
	/// How often the material's texture repeats along the line; kept for the drawing.
	/// </summary>
	public static void SetTextureScale (VectorLine line, float textureScale) {
		line.textureScale = textureScale;
	}

	/// <summary>
	/// Would set up the camera that draws the lines; there is no drawing camera here.
	/// </summary>
	public static void SetCamera (CameraClearFlags clearFlags) {}

	/// <summary>
	/// Destroys the line's object and clears the caller's reference.
	/// </summary>
	public static void DestroyLine (ref VectorLine line) {
		if (line == null) return;
		line.active = false;
		if (line.vectorObject != null) Object.Destroy(line.vectorObject);
		line = null;
	}
}
