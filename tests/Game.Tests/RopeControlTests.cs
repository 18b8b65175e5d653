/*
 * Tests for RopeController's input schemes on top of RopeScene's Thing, Player and Connected
 * helpers. Controls builds DpadProperties with a dpad and rope scheme, plus a GeneralInput. Mouse,
 * Finger and KeyZ each set one input and step once, so every call is one frame.
 */
using UnityEngine;
using Xunit;
using Pad = DpadProperties.DpadControlScheme;
using Scheme = DpadProperties.RopeControlScheme;

public class RopeControlTests : RopeScene {
	
	static void Controls(Pad pad, Scheme scheme){
		DpadProperties properties = Make("DpadProperties", typeof(DpadProperties)).GetComponent<DpadProperties>();
		properties.dpadControlScheme = pad;
		properties.ropeControlScheme = scheme;
		Make("GeneralInput", typeof(GeneralInput));
	}
	
	static void Mouse(Vector3 world, bool down){
		Input.SetMousePosition(Camera.main.WorldToScreenPoint(world));
		Input.SetMouseButton(0, down);
		Engine.Step();
	}
	
	static void Finger(int id, float x, TouchPhase phase){
		// Touches sit at screen height 300. Only x and the phase vary.
		Input.SetTouches(new Touch(id, new Vector2(x, 300), Vector2.zero, phase));
		Engine.Step();
	}
	
	static void KeyZ(bool down){
		Input.SetKey(KeyCode.Z, down);
		Engine.Step();
	}
	
	[Fact]
	public void RopeControl_TouchToTargetThrowsAndDragSwings(){
		Controls(Pad.None, Scheme.TouchToTarget);
		Thing("Hook", 0, 6, true);
		GameObject player = Player(Vector3.zero, typeof(RopeController));
		GameObject touchArea = Make("TouchArea", typeof(SphereCollider));
		touchArea.layer = LayerMask.NameToLayer("Touch");
		touchArea.transform.parent = player.transform;
		Camera.main.orthographicSize = 10;
		var initial = Listen("Player", "DidThrowInitialRope");
		Engine.Step(2);
		// A press and release near the hook at (0, 6) throws to it and counts as the initial
		// throw.
		Mouse(new Vector3(1, 5, 0), true);
		Mouse(new Vector3(1, 5, 0), false);
		Assert.True(Connected);
		Assert.Single(initial);
		Engine.Run(1f);
		// Pressing on the player's Touch-layer area and dragging 6 units right for 0.3 s must
		// swing it right without letting go.
		Mouse(player.transform.position, true);
		Mouse(player.transform.position + new Vector3(6, 0, 0), true);
		Engine.Run(0.3f);
		Assert.True(player.rigidbody.velocity.x > 1f);
		Assert.True(Connected);
	}
	
	[Theory]
	[InlineData(0, "Safe")]
	[InlineData(2, "Bee")]
	public void RopeControl_TouchSkipsLethalTargetWithoutHarpoons(int harpoons, string target){
		Controls(Pad.None, Scheme.TouchToTarget);
		// The tap lands on the lethal Bee. With no harpoons the throw goes to the nearby Safe
		// target instead.
		Thing("Bee", 0, 4, true).GetComponent<PlayfieldObject>().isLethal = true;
		Thing("Safe", 3, 4, true);
		Player(Vector3.zero, typeof(RopeController));
		BlackBoard.Write("Player", "HarpoonCount", harpoons);
		Engine.Step(2);
		Mouse(new Vector3(0, 4, 0), true);
		Assert.Equal(target, BlackBoard.Read<string>("Player", "RopeConnectionTarget"));
	}
	
	[Theory]
	[InlineData(Scheme.TapDPad, true, true, false)]
	[InlineData(Scheme.HoldToKeepConnection, true, false, true)]
	[InlineData(Scheme.HoldToKeepConnectionReversed, false, true, false)]
	public void RopeControl_ButtonSchemesThrowAndRelease(Scheme scheme, bool pressed, bool let, bool pressedAgain){
		Controls(Pad.BoothControl, scheme);
		Thing("Hook", 0, 6, true);
		Player(Vector3.zero, typeof(RopeController));
		Engine.Step(2);
		Dispatcher.SendMessage("Dpad", "DpadPropertiesDidRefresh");
		KeyZ(true);
		Assert.Equal(pressed, Connected);
		KeyZ(false);
		Assert.Equal(let, Connected);
		KeyZ(true);
		Assert.Equal(pressedAgain, Connected);
	}
	
	[Theory]
	[InlineData(Pad.BoothControl, true)]
	[InlineData(Pad.None, false)]
	public void RopeControl_PhoneDpadPushesConnectedPlayer(Pad pad, bool pushes){
		Application.platform = RuntimePlatform.IPhonePlayer;
		Controls(pad, Scheme.TapDPad);
		Thing("Hook", 0, 6, true);
		GameObject player = Player(Vector3.zero, typeof(RopeController));
		Engine.Step(2);
		// The tap at x 500 throws the rope. A second finger then drags from x 100 to 200, and only
		// the BoothControl dpad is expected to turn that into a push.
		Finger(1, 500, TouchPhase.Began);
		Finger(1, 500, TouchPhase.Ended);
		Assert.True(Connected);
		Finger(0, 100, TouchPhase.Began);
		Finger(0, 200, TouchPhase.Moved);
		Engine.Run(0.5f);
		Assert.Equal(pushes, player.rigidbody.velocity.x > 1f);
	}
	
	static void Pan(float dx, TouchPhase phase){
		Input.SetAxis("Horizontal", phase == TouchPhase.Ended ? 0 : 1);
		// Two fingers 100 pixels apart move together by dx, and the Horizontal axis reads 1 until
		// the Ended phase.
		Input.SetTouches(new Touch(0, new Vector2(300 + dx, 300), Vector2.zero, phase), new Touch(1, new Vector2(400 + dx, 300), Vector2.zero, phase));
		Engine.Step();
	}
	
	[Theory]
	[InlineData(RuntimePlatform.WindowsPlayer)]
	[InlineData(RuntimePlatform.IPhonePlayer)]
	public void RopeControl_AxisOrTwoFingerPanStartsMovesAndFinishes(RuntimePlatform platform){
		Application.platform = platform;
		Controls(Pad.None, Scheme.TouchToTarget);
		var pans = Listen("Input", "Pan");
		var starts = Listen("Input", "PanDidStart");
		var finishes = Listen("Input", "PanDidFinish");
		Engine.Step(2);
		// Two rounds must each add one pan start and one finish. Argument 3 of some Pan carries a
		// rightward vector.
		for (int i = 1; i <= 2; i++){
			Pan(0, TouchPhase.Began);
			Pan(50, TouchPhase.Moved);
			Pan(50, TouchPhase.Ended);
			Assert.Equal(i, starts.Count);
			Assert.Equal(i, finishes.Count);
		}
		Assert.Contains(pans, pan => pan[3].Read<Vector2>().x > 0);
	}
	
	[Fact]
	public void RopeControl_TargetIndicatorFollowsDpadAim(){
		Controls(Pad.BoothControl, Scheme.TapDPad);
		Thing("A", 3, 0, true);
		GameObject b = Thing("B", 0, 5, true);
		Player(Vector3.zero, typeof(RopeController));
		GameObject indicator = Make("TargetIndicator", typeof(TargetIndicator));
		indicator.GetComponent<TargetIndicator>().indicatorMaterial = new Material();
		Engine.Step(2);
		// Before any aim the indicator picks A at (3, 0), while the indicator itself sits at (0,
		// 0, 100).
		Assert.Equal("A", BlackBoard.Read<string>("Player", "TargetIndicatorTarget"));
		Assert.Equal(new Vector3(0, 0, 100), indicator.transform.position);
		Input.SetMousePosition(new Vector3(100, 300, 0));
		Input.SetMouseButton(0, true);
		Engine.Step();
		// Dragging the pointer upward aims at B above the player. The indicator moves onto B, and
		// Z then throws there.
		Input.SetMousePosition(new Vector3(100, 400, 0));
		Engine.Step();
		Assert.Equal("B", BlackBoard.Read<string>("Player", "TargetIndicatorTarget"));
		Assert.Equal(b.transform.position, indicator.transform.position);
		KeyZ(true);
		Assert.Equal("B", BlackBoard.Read<string>("Player", "RopeConnectionTarget"));
	}
}
