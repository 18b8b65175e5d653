/*
 * Draws a rope-targeting line each frame. Update reads the player's targeting origin, d-pad input
 * and rope range from the blackboard and asks Rope for the nearest connectable object. It then
 * either stretches the line from the origin to that target or collapses it onto the origin. The
 * chosen name is written back as Player/TargetIndicatorTarget, and the line texture scrolls over
 * time. Control schemes are read once in Start, and rope messages keep ropeConnected current.
 */
using UnityEngine;

public class TargetIndicator : PlayfieldComponent {
	public Material indicatorMaterial;

	Vector3[] indicatorLineNodes;
	Vector3 targetPosition;
	VectorLine indicatorLine;

	bool ropeConnected = false;

	void Start () {
		base.Start();
		indicatorLineNodes = new Vector3[2];
		
		indicatorLine = new VectorLine("Target Indicator Line", indicatorLineNodes, indicatorMaterial, 4.0f);
		
		Subscribe("Player", "RopeConnectionSourceDidRelease", RopeDisconnect);
		Subscribe("Player", "RopeConnectionSourceDidConnect", RopeConnect);
		padControlScheme = (DpadProperties.DpadControlScheme)BlackBoard.Read<int>("Dpad", "DpadControlScheme");
		ropeControlScheme = (DpadProperties.RopeControlScheme)BlackBoard.Read<int>("Dpad", "RopeControlScheme");
	}
	
	void RopeConnect () {
		ropeConnected = true;
	}
	void RopeDisconnect () {
		ropeConnected = false;
	}

	bool IsClearOfWalls (Vector3 fromPos, Vector3 toPos, string targetName) {
		RaycastHit hitInfo;
		if (Physics.Linecast(fromPos, toPos, out hitInfo, (1 << LayerMask.NameToLayer("LevelGeometry")))) {
			return false;
		}
		return true;
	}

	DpadProperties.DpadControlScheme padControlScheme;
	DpadProperties.RopeControlScheme ropeControlScheme;

	/// <summary>
	/// True hides the indicator: zero input outside single-button control, or touch-to-target rope
	/// control regardless of input.
	/// </summary>
	private bool dpadNeutral (Vector2 dpad) {
		// when controlling the rope on auto-pilot with directional pad, for rope targeting the players push direction is completely ignored
		if (dpad == Vector2.zero && padControlScheme != DpadProperties.DpadControlScheme.SingleButtonControl) {
			return true;
		}
		if (ropeControlScheme == DpadProperties.RopeControlScheme.TouchToTarget) {
			return true;
		}
		
		return false;
	}
	
	float cumDist = 0;
	float prevDist = 0;
	float timeAccumulator = 0;
	
	void Update () {
		Vector3 fromPosition = BlackBoard.Read<Vector3>("Player", "TargetingOrigin");
		Vector2 dpad = BlackBoard.Read<Vector2>("Dpad", "Normalized");
		float ropeBindBias = BlackBoard.Read<float>("Player", "RopeDirectionBias");
		float ropeConnectionRange = BlackBoard.Read<float>("Player", "RopeConnectionRange");
		string prevConnection = BlackBoard.Read<string>("Player", "LastConnectedObject");
		// These schemes ignore the d-pad for targeting. Under single-button control the zeroed
		// input still counts as not neutral, so the indicator can show, while touch-to-target
		// hides it.
		if (padControlScheme == DpadProperties.DpadControlScheme.SingleButtonControl || ropeControlScheme == DpadProperties.RopeControlScheme.TouchToTarget) {
			dpad = Vector2.zero;
		}

		string nextConnection = Rope.GetNearestConnectableForPosition(fromPosition, ropeConnectionRange, ropeBindBias, dpad, "Player", prevConnection, ropeConnected);
		Vector3 toPosition = BlackBoard.Read<Vector3>(nextConnection, "Position");
		
		// Don't show the indicator line when rope is connected and there are no other connection targets
		float distance = Vector3.Distance(fromPosition, toPosition);
		// While a rope is connected, a target shows only if it differs from the last connected
		// object; a line that hits LevelGeometry also hides it.
		if (!dpadNeutral(dpad) && nextConnection.Length > 0 && (!ropeConnected || prevConnection != nextConnection)
			&& IsClearOfWalls(fromPosition, toPosition, nextConnection)) {
			indicatorLineNodes[0] = toPosition;
			indicatorLineNodes[1] = fromPosition;
			ourTransform.position = toPosition;
			indicatorLine.active = true;
		} else {
			indicatorLineNodes[0] = fromPosition;
			indicatorLineNodes[1] = fromPosition;
			// The object is parked at z = 100 while no target is shown.
			ourTransform.position = new Vector3(0, 0, 100);
			cumDist = 0;
		}
		
		BlackBoard.Write("Player", "TargetIndicatorTarget", nextConnection);
		
		timeAccumulator += Time.deltaTime;

		float movingAlong = distance - prevDist;
		Vector.SetTextureScale(indicatorLine, 4.0f);
		// Both branches add deltaTime, so the texture offset advances one unit per second and
		// restarts at 0 whenever the line is hidden.
		float scale = 0.5f * Time.deltaTime;
		if (Mathf.Sign(movingAlong) > 0) {
			cumDist += scale * 2;
		} else {
			cumDist += scale * 2;
		}

		indicatorMaterial.SetTextureOffset("_MainTex", new Vector2(cumDist, 0));
		prevDist = distance;
	}
}
