using UnityEngine;
using System.Collections;

/// <summary>
/// The inspector values that choose the control schemes and size the d-pad. Writes them to the
/// "Dpad" board on Awake, before anyone's Start reads them, and sends ("Dpad",
/// "DpadPropertiesDidRefresh") a frame after its Start, once the other components have started.
/// </summary>
public class DpadProperties : MonoBehaviour {
	
	public enum DpadControlScheme {
		None,
		BoothControl,
		SingleButtonControl
	}
	
	public enum RopeControlScheme {
		TapDPad,
		HoldToKeepConnection,
		HoldToKeepConnectionReversed,
		TouchToTarget
	}
	
	public DpadControlScheme dpadControlScheme = DpadControlScheme.BoothControl;
	public RopeControlScheme ropeControlScheme = RopeControlScheme.TapDPad;
	/// <summary>
	/// Screen pixels from the d-pad's centre to full deflection.
	/// </summary>
	public float radius = 100f;
	/// <summary>
	/// The share of the radius that counts as no deflection.
	/// </summary>
	public float deadZone = 0.2f;
	
	void Awake(){
		WriteToBoard();
	}
	
	IEnumerator Start(){
		WriteToBoard();
		yield return null;
		Dispatcher.SendMessage("Dpad", "DpadPropertiesDidRefresh");
	}
	
	void WriteToBoard(){
		BlackBoard.Write("Dpad", "DpadControlScheme", (int)dpadControlScheme);
		BlackBoard.Write("Dpad", "RopeControlScheme", (int)ropeControlScheme);
		BlackBoard.Write("Dpad", "DeviceConfigRadius", radius);
		BlackBoard.Write("Dpad", "DeviceConfigDeadZone", deadZone);
	}
}
