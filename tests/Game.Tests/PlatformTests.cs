/*
 * Scene tests for the platform scripts. Each test builds a player and a ropable platform with the
 * helpers below, then advances the engine by frames or seconds. It then checks positions, renderer
 * or rigidbody flags, blackboard values and the messages heard. Every test steps once before
 * acting, so the scripts are running when Throw reaches the player's "ThrowRopeTo" handler through
 * the dispatcher.
 */
using System;
using UnityEngine;
using Xunit;

public class PlatformTests : SceneTest {
	
	/// <summary>The main camera, and the player as its prefab holds it: beside "Britney" under one parent, with its rope.</summary>
	internal static new GameObject Player(Vector3 at, params Type[] more){
		Camera camera = MainCamera(typeof(TrackingCamera));
		camera.orthographicSize = 8;
		camera.GetComponent<TrackingCamera>().focusCamera = camera;
		GameObject player = ScenePlayer(at, typeof(PlayfieldObject), typeof(PlayerStats), typeof(Rope));
		foreach (Type type in more) player.AddComponent(type);
		PlayerStats stats = player.GetComponent<PlayerStats>();
		stats.comboScores = new int[] { 50 };
		stats.scoreFloaterScores = new int[0];
		stats.hitPrefab = Prefab("Hit");
		return player;
	}
	
	/// <summary>A ropable platform on the playfield layer with the given scripts.</summary>
	internal static GameObject Plat(string name, Vector3 at, params Type[] types){
		// Types are added only after the layer and the isRopable flag are set on the new object.
		GameObject platform = Make(name, at, typeof(SphereCollider), typeof(PlayfieldObject));
		platform.layer = LayerMask.NameToLayer("Playfield");
		platform.GetComponent<PlayfieldObject>().isRopable = true;
		foreach (Type type in types) platform.AddComponent(type);
		return platform;
	}
	
	/// <summary>The throw RopeController's touch-to-target sends.</summary>
	internal static void Throw(Vector3 at){
		// The cast to Vector2 drops z, so only the x and y of the target travel with the message.
		Dispatcher.SendMessage("Player", "ThrowRopeTo", (Vector2)at);
	}
	
	[Fact]
	public void Platforms_RopedSinkingPlatformSinksAndRisesBack(){
		Player(Vector3.zero);
		GameObject platform = Plat("Sinker", new Vector3(0, 5, 0), typeof(SinkingPlatform));
		platform.GetComponent<SinkingPlatform>().upSpeed = 2;
		// Steps once so both objects' scripts are running before the rope is thrown.
		Engine.Step();
		Throw(platform.transform.position);
		Assert.True(BlackBoard.Read<bool>("Player", "IsRopeConnected"));
		Engine.Run(1f);
		// Expected to sink about one unit in one second roped, from y 5 to y 4, checked to one
		// decimal place.
		Assert.Equal(4f, platform.transform.position.y, 1);
		// The platform publishes its own position on the blackboard under its object name.
		Assert.Equal(platform.transform.position, BlackBoard.Read<Vector3>("Sinker", "Position"));
		Dispatcher.SendMessage("Player", "ReleaseRope");
		// At upSpeed 2, 0.6 s covers 1.2 units, which is more than the 1 unit sunk, so the
		// platform is expected back at exactly y 5.
		Engine.Run(0.6f);
		Assert.Equal(new Vector3(0, 5, 0), platform.transform.position);
	}
	
	[Fact]
	public void TogglablePlatform_ReactsToRopeAndTogglesOutOfPlay(){
		GameObject player = Player(Vector3.zero, typeof(RopeFollowTarget));
		GameObject platform = Plat("Gate", new Vector3(0, 5, 0), typeof(TogglablePlatform));
		// Each Listen list holds one entry per message heard, indexed by argument, so follow[0][0]
		// is the first argument of the first FollowTarget.
		var follow = Listen("Rope", "FollowTarget");
		var toggled = Listen("Gate", "DidToggle");
		Engine.Step();
		Throw(platform.transform.position);
		Assert.Equal("Gate", follow[0][0].Read<string>());
		// The first Toggle is expected to move the gate to z -1000, report false and drop the rope
		// that was on it, all without a step.
		Dispatcher.SendMessage("Gate", "Toggle");
		Assert.Equal(-1000f, platform.transform.position.z);
		Assert.False(toggled[0][0].Read<bool>());
		Assert.False(BlackBoard.Read<bool>("Player", "IsRopeConnected"));
		// The second Toggle restores z 0 and arrives as the second DidToggle entry, carrying true.
		Dispatcher.SendMessage("Gate", "Toggle");
		Assert.Equal(0f, platform.transform.position.z);
		Assert.True(toggled[1][0].Read<bool>());
	}
	
	[Fact]
	public void SwitchPlatform_SelfListeningToggleFlipsOncePerActivation(){
		SwitchPlatform sw = Plat("Lever", Vector3.zero, typeof(SwitchPlatform)).GetComponent<SwitchPlatform>();
		sw.switchType = SwitchPlatform.SwitchType.Toggle;
		sw.activationType = SwitchPlatform.ActivationType.OnMessageReceipt;
		sw.activationMessage = "Flip";
		var on = Listen("Lever", "SwitchDidTurnOn");
		// The switch's own activation message is listened to as well. One send is expected to be
		// heard twice while SwitchDidTurnOn is raised only once.
		var flips = Listen("Lever", "Flip");
		Engine.Step();
		Dispatcher.SendMessage("Lever", "Flip");
		Assert.Equal(2, flips.Count);
		Assert.Single(on);
		Assert.True(BlackBoard.Read<bool>("Lever", "SwitchPlatformActive"));
		// A Flip sent right away must leave the switch On. Only after the 1.1 s wait does a Flip
		// turn it Off.
		Dispatcher.SendMessage("Lever", "Flip");
		Assert.Equal(SwitchPlatform.SwitchState.On, sw.switchState);
		Engine.Run(1.1f);
		Dispatcher.SendMessage("Lever", "Flip");
		Assert.Equal(SwitchPlatform.SwitchState.Off, sw.switchState);
	}
	
	[Theory]
	[InlineData(SwitchPlatform.SwitchType.OnceOnly, 1, 0)]
	[InlineData(SwitchPlatform.SwitchType.Toggle, 1, 1)]
	[InlineData(SwitchPlatform.SwitchType.Timed, 2, 1)]
	public void SwitchPlatform_RopeHitsFlipByType(SwitchPlatform.SwitchType type, int ons, int offs){
		SwitchPlatform sw = Plat("Lever", Vector3.zero, typeof(SwitchPlatform)).GetComponent<SwitchPlatform>();
		sw.switchType = type;
		sw.timer = 0.5f;
		var on = Listen("Lever", "SwitchDidTurnOn");
		var off = Listen("Lever", "SwitchDidTurnOff");
		Engine.Step();
		// The message carries only the thrower's name, so no rope has to connect for the switch to
		// react.
		Dispatcher.SendMessage("Lever", "RopeThrownTo", "Player");
		Engine.Run(1.2f);
		Dispatcher.SendMessage("Lever", "RopeThrownTo", "Player");
		Assert.Equal(ons, on.Count);
		Assert.Equal(offs, off.Count);
	}
	
	[Fact]
	public void CrumblingPlatform_CrumblesWhileRopedDropsRopeAndComesBack(){
		GameObject platform = Plat("Crumb", new Vector3(0, 5, 0));
		MeshRenderer[] states = { Make("S0", typeof(MeshRenderer)).GetComponent<MeshRenderer>(), Make("S1", typeof(MeshRenderer)).GetComponent<MeshRenderer>() };
		CrumblingPlatform crumbling = platform.AddComponent<CrumblingPlatform>();
		// Two substates at one second each, with a two-second rebirth.
		crumbling.substateRenderers = states;
		crumbling.crumbleTimeStep = 1f;
		crumbling.rebirthTimeout = 2f;
		Player(Vector3.zero);
		Engine.Step();
		// S0 shows before any rope.
		Assert.True(states[0].enabled && !states[1].enabled);
		Throw(platform.transform.position);
		// After 1.1 s roped, the crumble has moved on one substate, to S1.
		Engine.Run(1.1f);
		Assert.True(!states[0].enabled && states[1].enabled);
		// One more second passes the last substate. The platform is then expected to show nothing,
		// be unropable and have let go of the rope.
		Engine.Run(1f);
		Assert.False(states[1].enabled);
		Assert.False(BlackBoard.Read<bool>("Crumb", "IsRopable"));
		Assert.False(BlackBoard.Read<bool>("Player", "IsRopeConnected"));
		// The rebirthTimeout of 2 s brings back S0 and ropability. A further 2 s unroped must
		// leave it whole.
		Engine.Run(2f);
		Assert.True(states[0].enabled && BlackBoard.Read<bool>("Crumb", "IsRopable"));
		Engine.Run(2f);
		Assert.True(states[0].enabled);
	}
	
	[Fact]
	public void CrumblingPlatform_CrumbledUnderTwoRopesRaisesItsEffectOnce(){
		CrumblingPlatform crumbling = Plat("Crumb", Vector3.zero, typeof(CrumblingPlatform)).GetComponent<CrumblingPlatform>();
		crumbling.substateRenderers = new[] { Make("S0", typeof(MeshRenderer)).GetComponent<MeshRenderer>() };
		crumbling.crumbleTimeStep = 1f;
		crumbling.stateChangeEffect = Prefab("Dust");
		Engine.Step();
		// Two different throwers rope the platform, yet within 2 s the Dust effect must be
		// instantiated just once. It is found by its clone name among all game objects.
		Dispatcher.SendMessage("Crumb", "RopeThrownTo", "Player");
		Dispatcher.SendMessage("Crumb", "RopeThrownTo", "Hook");
		Engine.Run(2f);
		Assert.Single(Resources.FindObjectsOfTypeAll(typeof(GameObject)), o => o.name == "Dust(Clone)");
	}
	
	[Fact]
	public void FallingPlatform_ShakesFallsAndRespawnsLettingGoOfTheRope(){
		GameObject platform = Plat("Faller", new Vector3(0, 5, 0));
		FallingPlatform falling = platform.AddComponent<FallingPlatform>();
		falling.fallDelay = 1f;
		falling.respawnY = 0f;
		platform.rigidbody.isKinematic = true;
		Player(new Vector3(-3, 5, 0));
		var released = Listen("Player", "RopeDidRelease");
		// Ninety unroped frames must neither move the platform nor make it non-kinematic.
		Engine.Step(90);
		Assert.Equal(new Vector3(0, 5, 0), platform.transform.position);
		Assert.True(platform.rigidbody.isKinematic);
		Throw(platform.transform.position);
		// With fallDelay 1 the platform stays kinematic at 0.9 s and is falling by 1.1 s.
		Engine.Run(0.9f);
		Assert.True(platform.rigidbody.isKinematic);
		Engine.Run(0.2f);
		Assert.True(platform.transform.position.y < 5 && !platform.rigidbody.isKinematic);
		while (released.Count == 0 && Time.time < 5) Engine.Step();
		Assert.Equal(new Vector3(0, 5, 0), platform.transform.position);
		Assert.True(platform.rigidbody.isKinematic);
	}
	
	[Fact]
	public void TouchablePlatform_RopedThenDiedLetsGoOfTheRope(){
		Player(Vector3.zero, typeof(RopeFollowTarget));
		Plat("Slider", new Vector3(0, 5, 0), typeof(TouchablePlatform)).rigidbody.isKinematic = true;
		Engine.Step();
		Throw(new Vector3(0, 5, 0));
		Assert.True(BlackBoard.Read<bool>("Player", "IsRopeConnected"));
		// Sent without a step, so the disconnect must happen inside the Died handling itself.
		Dispatcher.SendMessage("Slider", "Died");
		Assert.False(BlackBoard.Read<bool>("Player", "IsRopeConnected"));
	}
	
	[Theory]
	[InlineData(TouchablePlatform.ManipulationLimitMode.Unlimited, 4, -6, 8)]
	[InlineData(TouchablePlatform.ManipulationLimitMode.RadiusFree, 4, -3, 4)]
	[InlineData(TouchablePlatform.ManipulationLimitMode.RadiusOnly, 4, -4.472f, 7.236f)]
	[InlineData(TouchablePlatform.ManipulationLimitMode.RailVertical, 4, 0, 4)]
	[InlineData(TouchablePlatform.ManipulationLimitMode.RailHorizontal, -4, -4, 0)]
	public void TouchablePlatform_DraggedByTouchWithinItsLimits(TouchablePlatform.ManipulationLimitMode mode, float rail, float x, float y){
		Camera camera = MainCamera();
		// The mouse press and drag are read through this input object.
		Make("Input", typeof(DpadProperties), typeof(GeneralInput), typeof(TouchLayerInput));
		TouchablePlatform touchable = Plat("Slider", Vector3.zero, typeof(TouchablePlatform)).GetComponent<TouchablePlatform>();
		touchable.limitMode = mode;
		touchable.railLength = rail;
		touchable.rigidbody.isKinematic = true;
		Engine.Step();
		// Pressing over the platform's own screen point and stepping starts the touch on it. One
		// more step after the move applies the drag.
		Input.SetMousePosition(camera.WorldToScreenPoint(Vector3.zero));
		Input.SetMouseButton(0, true);
		Engine.Step();
		Input.SetMousePosition(camera.WorldToScreenPoint(new Vector3(-6, 8, 0)));
		Engine.Step();
		Vector3 at = touchable.transform.position;
		// Rounding to three decimals lets the RadiusOnly case, whose coordinates are not exact in
		// float, compare equal.
		Assert.Equal(new Vector3(x, y, 0), new Vector3((float)Math.Round(at.x, 3), (float)Math.Round(at.y, 3), at.z));
		Assert.Equal(at, BlackBoard.Read<Vector3>("Slider", "Position"));
	}
	
	[Fact]
	public void PlatformBounce_LaunchesThePlayerAndPlaysBounce(){
		GameObject platform = Make("Bouncer", typeof(SphereCollider), typeof(PlayfieldObject), typeof(PlatformBounce));
		platform.collider.isTrigger = true;
		GameObject bounce = Make("bounce", typeof(Animation));
		bounce.animation.playAutomatically = false;
		// The child's clip "bounce" is what the platform is expected to play when the player lands
		// on it.
		bounce.animation.AddClip(new AnimationClip { name = "bounce", length = 1 }, "bounce");
		bounce.transform.parent = platform.transform;
		GameObject player = Player(new Vector3(0, 1.5f, 0));
		var heard = Listen("Game", "BouncePlatformTriggered");
		while (heard.Count == 0 && Time.time < 2) Engine.Step();
		// The launch is expected to set exactly (-8, 0, 0), replacing the fall velocity.
		Assert.Equal(new Vector3(-8, 0, 0), player.rigidbody.velocity);
		Assert.True(bounce.animation.isPlaying);
	}
}
