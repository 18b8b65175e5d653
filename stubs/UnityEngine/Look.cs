// Stand-in for Unity's look: renderers, materials, textures, meshes, text (TextMesh, GUIText),
// immediate-mode GUI.Button and Gizmos. Nothing is drawn: these keep the values a drawing would use.
using System.Collections.Generic;

namespace UnityEngine
{
	// A texture asset; the host makes one with `new Texture { name = "..." }`.
	public class Texture : Object {}

	// A mesh asset. Like Unity, uv hands out and takes copies of the array.
	public class Mesh : Object
	{
		Vector2[] uvs = new Vector2[0];
		public Vector2[] uv {
			get { return (Vector2[])uvs.Clone(); }
			set { uvs = value == null ? new Vector2[0] : (Vector2[])value.Clone(); }
		}
	}

	// A property bag standing for a shader's inputs: colours, floats, vectors, and per-texture
	// texture, offset and scale. The host makes one with `new Material { name = "..." }`.
	public class Material : Object
	{
		Dictionary<string, Color> colors = new Dictionary<string, Color>();
		Dictionary<string, float> floats = new Dictionary<string, float>();
		Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();
		Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
		Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();
		Dictionary<string, Vector2> scales = new Dictionary<string, Vector2>();

		public Material() {}
		public Material(Material source) { name = source.name; CopyFrom(source); }

		void CopyFrom(Material source)
		{
			colors = new Dictionary<string, Color>(source.colors);
			floats = new Dictionary<string, float>(source.floats);
			vectors = new Dictionary<string, Vector4>(source.vectors);
			textures = new Dictionary<string, Texture>(source.textures);
			offsets = new Dictionary<string, Vector2>(source.offsets);
			scales = new Dictionary<string, Vector2>(source.scales);
		}

		// Instantiate(material) gets its own property bag.
		internal override void AfterClone() { CopyFrom(this); }

		static T Get<T>(Dictionary<string, T> d, string key, T fallback) { T v; return d.TryGetValue(key, out v) ? v : fallback; }

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }
		public Vector2 mainTextureScale { get { return GetTextureScale("_MainTex"); } set { SetTextureScale("_MainTex", value); } }

		public void SetColor(string name, Color value) { colors[name] = value; }
		public Color GetColor(string name) { return Get(colors, name, new Color(1f, 1f, 1f, 1f)); }
		public void SetFloat(string name, float value) { floats[name] = value; }
		public float GetFloat(string name) { return Get(floats, name, 0f); }
		public void SetVector(string name, Vector4 value) { vectors[name] = value; }
		public Vector4 GetVector(string name) { return Get(vectors, name, new Vector4(0f, 0f, 0f, 0f)); }
		public void SetTexture(string name, Texture value) { textures[name] = value; }
		public Texture GetTexture(string name) { return Get(textures, name, null); }
		public void SetTextureOffset(string name, Vector2 value) { offsets[name] = value; }
		public Vector2 GetTextureOffset(string name) { return Get(offsets, name, new Vector2(0f, 0f)); }
		public void SetTextureScale(string name, Vector2 value) { scales[name] = value; }
		public Vector2 GetTextureScale(string name) { return Get(scales, name, new Vector2(1f, 1f)); }
	}

	// sharedMaterial is the asset itself; material copies it on first use (named "... (Instance)")
	// and keeps using that copy until sharedMaterial or material is set to another one.
	public class Renderer : Component
	{
		public bool enabled { get; set; } = true;
		public Material sharedMaterial { get; set; }
		Material instance;

		public Material material {
			get {
				if (sharedMaterial == null) return null;
				if (!ReferenceEquals(sharedMaterial, instance)) {
					instance = new Material(sharedMaterial);
					instance.name = sharedMaterial.name + " (Instance)";
					sharedMaterial = instance;
				}
				return sharedMaterial;
			}
			set { sharedMaterial = value; }
		}

		// A copied renderer makes its own copy again, as the original's copy is not its own.
		internal override void AfterClone() { instance = null; }
	}

	public class MeshRenderer : Renderer {}
	public class ParticleRenderer : Renderer {}
	public class SkinnedMeshRenderer : Renderer { public Mesh sharedMesh { get; set; } }
	public class MeshFilter : Component { public Mesh sharedMesh { get; set; } }

	public enum TextAlignment { Left, Center, Right }
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

	public class TextMesh : Component { public string text { get; set; } = ""; }

	public class GUIText : Behaviour
	{
		public string text { get; set; } = "";
		public TextAnchor anchor { get; set; } = TextAnchor.UpperLeft;

		// Hit rule: the text sits at its transform's viewport position (x, y in 0..1 of the screen);
		// every glyph is 10 px wide and every line 20 px high, so the box is (longest line * 10) by
		// (lines * 20) px, placed around that point as anchor says (UpperLeft: the point is the box's
		// top-left corner, MiddleCenter: its centre, ...). Screen y grows upward from the bottom.
		public bool HitTest(Vector3 screenPosition)
		{
			string[] lines = (text ?? "").Split('\n');
			int longest = 0;
			foreach (string line in lines) longest = System.Math.Max(longest, line.Length);
			float w = longest * 10f, h = lines.Length * 20f;
			Vector3 p = transform.position;
			float x = p.x * Screen.width, top = p.y * Screen.height;
			int a = (int)anchor;
			x -= w * (a % 3) / 2f;
			top += h * (a / 3) / 2f;
			return screenPosition.x >= x && screenPosition.x < x + w && screenPosition.y <= top && screenPosition.y > top - h;
		}
	}

	// Immediate-mode GUI. GUI coordinates start at the screen's top left with y growing downward.
	public static class GUI
	{
		// True in the frame the left mouse button went down inside position.
		public static bool Button(Rect position, string text)
		{
			if (!Input.GetMouseButtonDown(0)) return false;
			Vector3 m = Input.mousePosition;
			float x = m.x, y = Screen.height - m.y;
			return x >= position.x && x < position.x + position.width && y >= position.y && y < position.y + position.height;
		}
	}

	// Editor drawing: keeps the colour, draws nothing.
	public static class Gizmos
	{
		public static Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
		public static void DrawLine(Vector3 from, Vector3 to) {}
		public static void DrawWireSphere(Vector3 center, float radius) {}
		public static void DrawCube(Vector3 center, Vector3 size) {}
	}
}
