/*
 * Keeps a GUI object's x and y lined up with a reference point: either a viewport edge or centre,
 * or another transform. Each axis has its own Anchor. The reference point is found in viewport
 * coordinates, shifted by the margin, optionally offset by the root parent, converted into the
 * object's own space, optionally clamped, and written into that axis of the position. Positioning
 * runs once in Start, and then each frame from Update or LateUpdate if enabled. Before
 * positioning, any GUIAnchor on an anchor transform is updated first, so a chain of anchors
 * resolves from its target outward. SpaceUtils does all world, screen and viewport conversions
 * through the chosen camera.
 */
using UnityEngine;


public class GUIAnchor : MonoBehaviour
{
	/// <summary>
	/// Settings for one axis; InitializeAnchors decides which axis it drives by setting its axis
	/// field.
	/// </summary>
	[System.SerializableAttribute]
	public class Anchor
	{
		public bool enabled;
		public GUIAnchor.Alignment anchorViewport;
		public Transform anchorTransform;
		/// <summary>
		/// The units follow marginSpace: pixels for Screen, fractions of the view for Viewport,
		/// world units for World.
		/// </summary>
		public float margin;
		public GUIAnchor.Space ourSpace;
		public GUIAnchor.Space anchorSpace;
		public GUIAnchor.Space marginSpace;
		public bool isClamped;
		/// <summary>
		/// The clamp is applied after conversion to ourSpace, so min and max are in ourSpace units;
		/// the default range is 0 to 1.
		/// </summary>
		public float min;
		public float max = 1f;
		/// <summary>
		/// InitializeAnchors sets this to Vector3.right for anchorX and Vector3.up for anchorY;
		/// other methods use it to tell the two axes apart.
		/// </summary>
		[HideInInspector]
		public Vector3 axis;
		/// <summary>
		/// Holds the anchor transform's position from the last check, so isAnchorMoved can detect
		/// movement.
		/// </summary>
		[HideInInspector]
		public Vector3 previousAnchorPosition;
	}
	
	/// <summary>
	/// Any value except Left or Right (for x), or Top or Bottom (for y), including None and Middle,
	/// resolves to the view centre, 0.5.
	/// </summary>
	public enum Alignment 
	{
		None,
		Left,
		Right,
		Middle,
		Top,
		Bottom	
	}
	
	public enum Space 
	{
		World,
		Screen,
		Viewport
	}
	
	public enum Axis
	{
		X,
		Y,
		Z
	}
	
	public bool isUpdatedOnEveryFrame;
	public bool isLateUpdated;
	public bool isUpdatedOnStart = true;
	public bool useLocalPosition;
	public bool isAnchoredToRoot;
	
	public GUIAnchor.Anchor anchorX;
	public GUIAnchor.Anchor anchorY;

	public Camera camera;
	private Transform cameraTransform;
	private Vector3 previousCameraPosition;

	void Start () 
	{
		// If no camera is assigned and no object named GUICamera exists, Start returns early,
		// skipping the camera-transform cache and the first positioning.
		if(!camera)
		{
			GameObject guiCamera = GameObject.Find("GUICamera");
			if(guiCamera)
			{
				camera = GameObject.Find("GUICamera").camera;
			}
			else
			{
				return;
			}
		}
		
		cameraTransform = camera.transform;
		previousCameraPosition = cameraTransform.position;
		if(isUpdatedOnStart)
		{
			UpdatePosition();
		}
	}

	void Update ()
	{
		if(isLateUpdated)
		{
			return;
		}
		
		UpdateStatus();
	}
	
	void LateUpdate()
	{
		if(!isLateUpdated)
		{
			return;	
		}
		
		UpdateStatus();
	}

	/// <summary>
	/// Outside play mode in the editor, the position is recomputed on every call without checking
	/// for movement. In play mode, it is recomputed only when an anchor transform or the camera has
	/// moved.
	/// </summary>
	void UpdateStatus()
	{
		if(!isUpdatedOnEveryFrame)
		{
			return;
		}
		
		if(camera == null)
		{
			return;	
		}
		
		if(Application.isEditor && !Application.isPlaying)
		{
			UpdatePosition();
			return;	
		}
			
		if(isUpdatedOnEveryFrame)
		{
			// Because of the else-if chain, a frame where anchorX moved does not refresh anchorY's
			// stored position, so a move of anchorY causes one more recompute on the next frame.
			if(isAnchorMoved(anchorX))
			{
				UpdatePosition();
			}
			else if(isAnchorMoved(anchorY))
			{
				UpdatePosition();
			}
			else if(cameraTransform.position != previousCameraPosition)
			{
				UpdatePosition();
				previousCameraPosition = cameraTransform.position;
			}
		}
	}
	
	/// <summary>
	/// Has a side effect: it stores the new position, so the same movement is reported only once.
	/// </summary>
	bool isAnchorMoved(Anchor anchor)
	{
		if(anchor.anchorTransform)
		{
			if(anchor.anchorTransform.position != anchor.previousAnchorPosition)
			{
				anchor.previousAnchorPosition = anchor.anchorTransform.position;
				return true;
			}
		}
		return false;
	}

	void InitializeAnchors()
	{
		if(camera == null)
		{
			GameObject guiCamera = GameObject.Find("GUICamera");
			if(guiCamera)
			{
				camera = guiCamera.camera;
			}
		}

		if(anchorX == null)
		{
			anchorX = new GUIAnchor.Anchor();
		}
		
		if(anchorY == null)
		{
			anchorY = new GUIAnchor.Anchor();	
		}
		
		anchorX.axis = Vector3.right;
		anchorY.axis = Vector3.up;
		
		// Positions the objects we anchor to first, so our calculation reads their updated
		// positions.
		if(anchorX.enabled && anchorX.anchorTransform)
		{
			UpdateAnchorTransformPosition(anchorX.anchorTransform);
		}
		if(anchorY.enabled && anchorY.anchorTransform)
		{
			UpdateAnchorTransformPosition(anchorY.anchorTransform);
		}
	}
	
	void UpdateAnchorTransformPosition(Transform transform)
	{
		GUIAnchor anchor = transform.GetComponent<GUIAnchor>();
		if(anchor) 
		{
			anchor.UpdatePosition();
		}

	}

	/// <summary>
	/// Adds the margin in marginSpace by converting there and back. Example: view 1024 px wide,
	/// Right anchor, margin -20 in Screen space: viewport x 1 becomes 1024 px, then 1004 px, then
	/// about 0.98 in viewport units.
	/// </summary>
	Vector3 AddMargin(Vector3 center, Anchor anchor)
	{
		Vector3 margin = anchor.axis * anchor.margin;
		switch(anchor.marginSpace)
		{
			case(Space.Screen):
				Vector3 screenPosition = SpaceUtils.Convert(center, Space.Viewport, Space.Screen, camera) + margin;
				return SpaceUtils.Convert(screenPosition, Space.Screen, Space.Viewport, camera);
			case(Space.Viewport):
				return center + margin;
			case(Space.World):
				Vector3 worldPosition = SpaceUtils.Convert(center, Space.Viewport, Space.World, camera) + margin;
				return SpaceUtils.Convert(worldPosition, Space.World, Space.Viewport, camera);
			default:
				break;
		}
		return margin;
	} 

	public void UpdatePosition()
	{
		InitializeAnchors();
		// Starting from the current position keeps z, and any disabled axis, unchanged.
		Vector3 offset = Vector3.zero;
		if(useLocalPosition)
		{
			offset = transform.localPosition;	
		}
		else
		{
			offset = transform.position;
		}
		
		if(anchorX.enabled)
		{
			offset.x = CalculateAnchorPosition(anchorX).x;
		}
		if(anchorY.enabled)
		{
			offset.y = CalculateAnchorPosition(anchorY).y;
		}
		// The result goes back to the same position the starting offset was read from.
		if(useLocalPosition)
		{
			transform.localPosition = offset;
		}
		else
		{
			transform.position = offset;
		}
	}

	Vector3 CalculateAnchorPosition(Anchor anchor)
	{
		Vector3 positionInViewport = Vector3.zero;
		// With a transform, all components come from its converted position. Without one, only
		// this axis gets an alignment value and the others stay 0.
		if(anchor.anchorTransform)
		{
			positionInViewport = SpaceUtils.Convert(anchor.anchorTransform.position, anchor.anchorSpace, Space.Viewport, camera);
		}
		else 
		{
			if(anchor.axis == Vector3.right)
			{
				Alignment horizontalAlignment = anchorX.anchorViewport;
				positionInViewport.x = (horizontalAlignment == Alignment.Left ? 0 : ((horizontalAlignment == Alignment.Right) ? 1 : 0.5f));
			}
			else
			{
				Alignment verticalAlignment = anchorY.anchorViewport;
				positionInViewport.y = (verticalAlignment == Alignment.Bottom ? 0 : ((verticalAlignment == Alignment.Top) ? 1 : 0.5f));
			}
		}

		positionInViewport = AddMargin(positionInViewport, anchor);
		
		if(isAnchoredToRoot)
		{
			// Shifts by how far the root parent sits from the view centre. Example: a root at
			// viewport (0.6, 0.5) moves the point +0.1 in x.
			positionInViewport += (SpaceUtils.Convert(TransformUtils.FindParent(transform).position, Space.World, Space.Viewport, camera) - new Vector3(0.5f,0.5f,0));
			positionInViewport.z = 0;
		}
		
		Space ourSpace = anchor.axis == Vector3.right ? anchorX.ourSpace : anchorY.ourSpace;
		switch(ourSpace)
		{
			case Space.Screen:
				positionInViewport = SpaceUtils.Convert(positionInViewport, Space.Viewport, Space.Screen, camera);
				break;
			case Space.World:
				positionInViewport = SpaceUtils.Convert(positionInViewport, Space.Viewport, Space.World, camera);
				break;
			default:
				break;
		}
		
		if(anchor.isClamped)
		{
			if(anchor.axis == Vector3.right)
			{
				positionInViewport.x = Mathf.Clamp(positionInViewport.x, anchor.min, anchor.max);
			}
			else
			{
				positionInViewport.y = Mathf.Clamp(positionInViewport.y, anchor.min, anchor.max);
			}
		}
		return positionInViewport;
	}
	
	/// <summary>
	/// Divides x and y by the parent's scale, taken as lossyScale over localScale. Example: lossy
	/// 2, local 0.5 gives parent 4, so 8 becomes 2.
	/// </summary>
	Vector3 Scale(Vector2 center)
	{
		Vector3 parentScale = transform.lossyScale;
		parentScale.x *= 1 / transform.localScale.x;
		parentScale.y *= 1 / transform.localScale.y;
		
		Vector2 newValue = center;
		Vector3 postscaleValue = newValue;
		postscaleValue.x *= 1 / parentScale.x;
		postscaleValue.y *= 1 / parentScale.y;
		
		return postscaleValue;
	}
	
	public class SpaceUtils
	{
		public static Vector3 Convert(Vector3 position, Space from, Space to, Camera camera)
		{
			// Returns the input unchanged when both spaces are equal; each helper below does the
			// same for a target it doesn't handle.
			if(from != to)
			{
				switch(from)
				{
					case Space.Screen:
						return convertSpaceScreenTo(position, to, camera);
					case Space.Viewport:
						return convertSpaceViewportTo(position, to, camera);
					case Space.World:
						return convertSpaceWorldTo(position, to, camera);
					default:
						break;
				}
			}
			return position;
		}
		
		static Vector3 convertSpaceScreenTo(Vector3 position, Space to, Camera camera)
		{
			switch(to)
			{
				case Space.Viewport:
					return camera.ScreenToViewportPoint(position);
				case Space.World:
					return camera.ScreenToWorldPoint(position);
				default:
					break;
			}
			return position;
		}

		static Vector3 convertSpaceViewportTo(Vector3 position, Space to, Camera camera)
		{
			switch(to)
			{
				case Space.Screen:
					return camera.ViewportToScreenPoint(position);
				case Space.World:
					return camera.ViewportToWorldPoint(position);
				default:
					break;
			}
			return position;
		}
		
		static Vector3 convertSpaceWorldTo(Vector3 position, Space to, Camera camera)
		{
			switch(to)
			{
				case Space.Screen:
					return camera.WorldToScreenPoint(position);
				case Space.Viewport:
					return camera.WorldToViewportPoint(position);
				default:
					break;
			}
			return position;
		}
	}
}
