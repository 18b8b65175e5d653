/*
 * Drives the player's rope through dispatcher messages and checks what it publishes. It checks the
 * IsRopeConnected flag on the Player board, messages in the Rope and Player domains, and the
 * player's distance to what it hangs from. RopeScene builds the scene: a main camera, the player
 * from ScenePlayer with PlayfieldObject and Rope plus any extras, and sphere-collider platforms on
 * the Playfield layer marked ropable or not. Tests step the engine before sending throws, so the
 * components' Start has run before they receive messages.
 */
using System;
using UnityEngine;
using Xunit;

/// <summary>
/// The player's scene shape and ropable platforms, shared by RopeTests and RopeControlTests.
/// </summary>
public abstract class RopeScene : SceneTest {
	
	/// <summary>
	/// Hides SceneTest.Player. This player is not made kinematic, so the rope can swing and pull
	/// it, and ScenePlayer freezes its z. PlayfieldObject is added before Rope, so its Start runs
	/// first, and the camera is made first because ScenePlayer expects it.
	/// </summary>
	protected static new GameObject Player(Vector3 at, params Type[] extra){
		MainCamera();
		GameObject p = ScenePlayer(at, typeof(PlayfieldObject), typeof(Rope));
		foreach (Type t in extra) p.AddComponent(t);
		return p;
	}
	
	/// <summary>
	/// A platform at (x, y, 0). Only ropable ones are taken by the nearest-target throws, as the
	/// Coin in Rope_ThrowerPartsConnectToTheirTarget shows.
	/// </summary>
	protected static GameObject Thing(string name, float x, float y, bool ropable, params Type[] extra){
		GameObject o = Make(name, new Vector3(x, y, 0), typeof(SphereCollider), typeof(PlayfieldObject));
		foreach (Type t in extra) o.AddComponent(t);
		o.layer = LayerMask.NameToLayer("Playfield");
		o.tag = "Playfield";
		o.GetComponent<PlayfieldObject>().isRopable = ropable;
		return o;
	}
	
	/// <summary>
	/// Read straight from the Player board, so it can be checked right after a message is sent
	/// without stepping the engine.
	/// </summary>
	protected static bool Connected { get { return BlackBoard.Read<bool>("Player", "IsRopeConnected"); } }
	
	protected static void Send(string domain, string message, params object[] args){
		Dispatcher.SendMessage(domain, message, args);
	}
	
	protected static float Dist(GameObject a, GameObject b){
		return Vector3.Distance(a.transform.position, b.transform.position);
	}
}

public class RopeTests : RopeScene {
	
	[Fact]
	public void Rope_ThrowConnectsSwingsReelsInAndReleases(){
		GameObject hook = Thing("Hook", 0, 10, true);
		GameObject player = Player(new Vector3(-6, 4, 0));
		// Each entry is one delivery's arguments, and index 1 carries the target's name.
		var thrown = Listen("Rope", "RopeThrownTo");
		var released = Listen("Rope", "RopeDidRelease");
		Engine.Step();
		Send("Player", "ThrowRopeTo", new Vector2(0, 10));
		Assert.Equal("Hook", thrown[0][1].Read<string>());
		Assert.True(Connected);
		// The player starts sqrt(6² + 6²) ≈ 8.49 from the hook. After a second it is held at about
		// 8 and has moved right of x = -5.
		Engine.Run(1f);
		Assert.InRange(Dist(player, hook), 7.9f, 8.01f);
		Assert.True(player.transform.position.x > -5f);
		Send("Player", "ReleaseRope");
		Assert.False(Connected);
		Assert.Equal("Hook", released[0][1].Read<string>());
		// Released, the player falls free and ends more than 9 from the hook.
		Engine.Run(1f);
		Assert.True(Dist(player, hook) > 9f);
	}
	
	[Fact]
	public void Rope_TogglablePlatformTurnedOffReleasesPlayersRope(){
		Thing("Toggle", 0, 6, true, typeof(TogglablePlatform));
		Player(Vector3.zero, typeof(RopeFollowTarget));
		var released = Listen("Rope", "RopeDidRelease");
		Engine.Step();
		// ThrowRopeToObject names the target instead of giving a point.
		Send("Player", "ThrowRopeToObject", "Toggle");
		Assert.True(Connected);
		Engine.Step();
		// The platform is turned off through its own domain, and the rope lets go at once with no
		// step between.
		Send("Toggle", "TurnOff");
		Assert.False(Connected);
		Assert.Equal("Toggle", released[0][1].Read<string>());
	}
	
	[Fact]
	public void Rope_MissedThrowShowsMarkerBriefly(){
		Player(Vector3.zero);
		MeshRenderer marker = Make("MissedRope", typeof(MeshRenderer), typeof(MissedRope)).GetComponent<MeshRenderer>();
		marker.enabled = false;
		Engine.Step();
		// Nothing lies below, so the throw misses. The marker is expected near (0, -3), half way
		// to the aimed point, still visible at 0.05 s and hidden by 0.15 s.
		Send("Player", "ThrowRopeTo", new Vector2(0, -6));
		Assert.True(marker.enabled);
		Assert.True(Vector3.Distance(new Vector3(0, -3, 0), marker.transform.position) < 0.1f);
		Engine.Run(0.05f);
		Assert.True(marker.enabled);
		Engine.Run(0.1f);
		Assert.False(marker.enabled);
	}
	
	[Theory]
	[InlineData(30, 0, 0, "A", "RopeConnectedShort")]
	[InlineData(30, 0, 1, "B", "RopeConnectedMedium")]
	[InlineData(30, -1, 0, "C", "RopeConnectedLong")]
	[InlineData(30, 0, -1, "A", "RopeConnectedShort")]
	[InlineData(2, 0, 0, null, null)]
	public void Rope_ThrowToNearestInRangePrefersDirection(float range, float x, float y, string target, string length){
		// From the origin A is 3 away, B is 7 and C is 13; the cases map these to the short,
		// medium and long connection messages. Aiming down finds nothing there and still picks A,
		// while a range of 2 reaches none and leaves an empty target.
		Thing("A", 3, 0, true); Thing("B", 0, 7, true); Thing("C", -13, 0, true);
		Player(Vector3.zero);
		var thrown = Listen("Rope", "RopeThrownTo");
		// With no target the short message is listened to, so both counts stay zero. Otherwise
		// each throw must give exactly one length message.
		var lengths = Listen("Rope", length ?? "RopeConnectedShort");
		Engine.Step();
		Send("Player", "ThrowRopeToNearestInRange", range, new Vector2(x, y));
		Assert.Equal(target ?? "", BlackBoard.Read<string>("Player", "RopeConnectionTarget"));
		Assert.Equal(thrown.Count, lengths.Count);
		// FindNearestRopeable takes no direction or range and names A in every case.
		Assert.Equal("A", RopeUtils.FindNearestRopeable(Vector2.zero));
	}
	
	[Fact]
	public void Rope_SteeredThrowWithFallbackKeepsOffPreviousTarget(){
		Thing("A", 3, 0, true); Thing("B", 0, 7, true);
		Player(Vector3.zero);
		Engine.Step();
		Send("Player", "ThrowRopeTo", new Vector2(3, 0));
		Send("Player", "ReleaseRope");
		// With the extra true, aiming down connects to nothing even though A, the last target, is
		// in range; aiming up then takes B.
		Send("Player", "ThrowRopeToNearestInRange", 30f, new Vector2(0, -1), true);
		Assert.False(Connected);
		Send("Player", "ThrowRopeToNearestInRange", 30f, new Vector2(0, 1), true);
		Assert.Equal("B", BlackBoard.Read<string>("Player", "RopeConnectionTarget"));
	}
	
	[Theory]
	[InlineData(typeof(ReleaseRopeOnCollision), "RopeDidReleaseOnCollision", true)]
	[InlineData(typeof(DestroyRopeOnCollision), "RopeDidDestroy", false)]
	public void Rope_LineCrossingObstacleReleasesOrDestroysRope(Type part, string message, bool canRethrow){
		Thing("Hook", 0, 8, true);
		// The saw starts off the rope's line from (0, 0) to (0, 8). Moved to (0, 3), it crosses
		// that line and ends the connection within three steps, with one message heard.
		GameObject saw = Thing("Saw", 4, 4, false, part);
		Player(Vector3.zero);
		var heard = Listen("Player", message);
		Engine.Step(2);
		Send("Player", "ThrowRopeTo", new Vector2(0, 8));
		Engine.Step();
		Assert.True(Connected);
		saw.transform.position = new Vector3(0, 3, 0);
		Engine.Step(3);
		Assert.False(Connected);
		Assert.Single(heard);
		// Once the saw is back off the line, only the release part lets a new throw connect; after
		// the destroy part the rope stays unusable.
		saw.transform.position = new Vector3(4, 4, 0);
		Send("Player", "ThrowRopeTo", new Vector2(0, 8));
		Assert.Equal(canRethrow, Connected);
	}
	
	[Theory]
	[InlineData("ThrowRopeTo", false)]
	[InlineData("ThrowRopeToIgnoringWalls", true)]
	public void Rope_LevelGeometryBlocksThrowUnlessIgnoringWalls(string message, bool connects){
		Thing("Hook", 0, 8, true);
		// The wall sits between the player and the hook. Being blocked is not reported as
		// RopeDidMiss in either case.
		Make("Wall", new Vector3(0, 4, 0), typeof(SphereCollider)).layer = LayerMask.NameToLayer("LevelGeometry");
		Player(Vector3.zero);
		var missed = Listen("Rope", "RopeDidMiss");
		Engine.Step();
		Send("Player", message, new Vector2(0, 8));
		Assert.Equal(connects, Connected);
		Assert.Empty(missed);
	}
	
	[Theory]
	[InlineData(typeof(ThrowRopeToDirection), "B")]
	[InlineData(typeof(ThrowRopeToTarget), "C")]
	[InlineData(typeof(ThrowRopeToNearest), "A")]
	[InlineData(typeof(ThrowRopeToNearestFromSelection), "B")]
	public void Rope_ThrowerPartsConnectToTheirTarget(Type part, string target){
		Thing("A", 3, 0, true); Thing("B", 0, 7, true); Thing("C", -13, 0, true);
		Thing("Coin", 1, -1, false); // nearer than A, but not ropable
		Component thrower = Player(Vector3.zero).AddComponent(part);
		if (thrower is ThrowRopeToTarget) ((ThrowRopeToTarget)thrower).target = "C";
		ThrowRopeToNearestFromSelection selection = thrower as ThrowRopeToNearestFromSelection;
		// C lies 13 away, beyond the range of 10, so this selection yields B.
		if (selection != null){ selection.range = 10; selection.selection = new[] { "C", "B" }; }
		var thrown = Listen("Rope", "RopeThrownTo");
		// Five steps but one RopeThrownTo: each thrower part throws once.
		Engine.Step(5);
		Assert.Equal(target, BlackBoard.Read<string>("Player", "RopeConnectionTarget"));
		Assert.Single(thrown);
	}
	
	[Fact]
	public void Rope_ChangeLengthRollInAndDisable(){
		GameObject hook = Thing("Hook", 0, 8, true);
		GameObject winch = Thing("Winch", 8, -2, true, typeof(RollInRope));
		GameObject player = Player(new Vector3(0, 1, 0));
		var disabled = Listen("Player", "RopeDidDisable");
		Engine.Step();
		Send("Player", "ThrowRopeTo", new Vector2(0, 8));
		// The two changes leave RopeMaxDistance at 10, and after two seconds the player hangs
		// about 10 from the hook.
		Send("Player", "ChangeRopeLength", -3f);
		Send("Player", "ChangeRopeLength", 5f);
		Engine.Run(2f);
		Assert.Equal(10f, BlackBoard.Read<float>("Player", "RopeMaxDistance"));
		Assert.InRange(Dist(player, hook), 9.9f, 10.01f);
		// The winch pulls the player to within 1.5 to 2.5 of it in one second.
		Send("Player", "ThrowRopeTo", new Vector2(8, -2));
		Engine.Run(1f);
		Assert.InRange(Dist(player, winch), 1.5f, 2.5f);
		// Once disabled, a new throw does not connect, and RopeDidDisable is sent once.
		Send("Player", "DisableRope");
		Send("Player", "ReleaseRope");
		Send("Player", "ThrowRopeTo", new Vector2(0, 8));
		Assert.False(Connected);
		Assert.Single(disabled);
	}
}
