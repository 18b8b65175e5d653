// Stand-in for Unity's Camera and GUILayer: orthographic cameras looking down +z, with screen/viewport/world conversions.
namespace UnityEngine
{
	public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

	// Always orthographic and never rotated: it sees orthographicSize above and below its position,
	// orthographicSize * aspect left and right, over the whole screen. A point's z in viewport or
	// screen space is its distance in front of the camera.
	public class Camera : Behaviour
	{
		const float nearClip = 0.3f;	// where screen rays start, in front of the camera
		public float orthographicSize = 5f;
		public bool orthographic { get { return true; } }
		public float aspect { get { return (float)Screen.width / Screen.height; } }

		// The first live, enabled camera tagged "MainCamera".
		public static Camera main {
			get {
				foreach (Camera c in Object.FindLive<Camera>())
					if (c.enabled && c.gameObject.CompareTag("MainCamera")) return c;
				return null;
			}
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 o = transform.position;
			float h = orthographicSize * 2f;
			return new Vector3((position.x - o.x) / (h * aspect) + 0.5f, (position.y - o.y) / h + 0.5f, position.z - o.z);
		}
		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			Vector3 o = transform.position;
			float h = orthographicSize * 2f;
			return new Vector3(o.x + (position.x - 0.5f) * h * aspect, o.y + (position.y - 0.5f) * h, o.z + position.z);
		}
		public Vector3 ViewportToScreenPoint(Vector3 position) { return new Vector3(position.x * Screen.width, position.y * Screen.height, position.z); }
		public Vector3 ScreenToViewportPoint(Vector3 position) { return new Vector3(position.x / Screen.width, position.y / Screen.height, position.z); }
		public Vector3 WorldToScreenPoint(Vector3 position) { return ViewportToScreenPoint(WorldToViewportPoint(position)); }
		public Vector3 ScreenToWorldPoint(Vector3 position) { return ViewportToWorldPoint(ScreenToViewportPoint(position)); }
		public Ray ScreenPointToRay(Vector3 position)
		{
			return new Ray(ScreenToWorldPoint(new Vector3(position.x, position.y, nearClip)), Vector3.forward);
		}
	}

	public class GUILayer : Behaviour {}
}
