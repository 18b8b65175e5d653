/*
 * Runs the movers against the engine and checks where they end up. It covers a path platform that
 * moves only while roped and under each wrap mode, followers of the player's board position, a
 * linear mover that bounces, and rotators and a bobbing object. Path builds a ropable lift on the
 * Playfield layer with points (0,0), (1,0) and (1,1) at speed 1, a path 2 units long. Tests set
 * positions and board values, advance time, then compare positions within 0.05.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class MoverTests : SceneTest {
	
	static MoveAlongPath Path(MoveAlongPath.On on, MoveAlongPath.MoveMode mode, MoveAlongPath.WrapMode wrap){
		GameObject lift = Make("Lift", Vector3.zero, typeof(SphereCollider), typeof(PlayfieldObject), typeof(MoveAlongPath));
		lift.layer = LayerMask.NameToLayer("Playfield");
		lift.GetComponent<PlayfieldObject>().isRopable = true;
		MoveAlongPath path = lift.GetComponent<MoveAlongPath>();
		path.on = on;
		path.moveMode = mode;
		path.wrapMode = wrap;
		path.speed = 1f;
		path.points = new List<Vector3> { Vector3.zero, new Vector3(1, 0, 0), new Vector3(1, 1, 0) };
		return path;
	}
	
	static void AssertNear(Vector3 expected, Vector3 actual){
		Assert.True(Vector3.Distance(expected, actual) < 0.05f, expected + " != " + actual);
	}
	
	[Fact]
	public void Movers_RopedPathPlatformDrawsItsPathAndMovesWhileRoped(){
		Player(new Vector3(0, -4, 0), typeof(Rope));
		// The two path segments are drawn as lines, and the lift stays at the origin until it is
		// roped.
		MoveAlongPath lift = Path(MoveAlongPath.On.Roped, MoveAlongPath.MoveMode.Roped, MoveAlongPath.WrapMode.Once);
		var lines = Listen("LineRenderer", "DrawLine");
		Engine.Run(1f);
		Assert.Equal(2, lines.Count);
		Assert.Equal(new Vector3(1, 0, 0), lines[0][1].Read<Vector3>());
		Assert.Equal(0.1f, lines[1][3].Read<float>());
		Assert.Equal(Vector3.zero, lift.transform.position);
		
		Dispatcher.SendMessage("Player", "ThrowRopeToObject", "Lift");
		// 1.5 s at speed 1 along the path goes 1 unit to (1, 0), then 0.5 up to (1, 0.5); after
		// the release the lift stays there.
		Engine.Run(1.5f);
		AssertNear(new Vector3(1, 0.5f, 0), lift.transform.position);
		
		Dispatcher.SendMessage("Player", "ReleaseRope");
		Engine.Run(1f);
		AssertNear(new Vector3(1, 0.5f, 0), lift.transform.position);
	}
	
	[Theory]
	[InlineData(MoveAlongPath.WrapMode.Once, 1f, 1f)]
	[InlineData(MoveAlongPath.WrapMode.Loop, 0.646f, 0.646f)]
	[InlineData(MoveAlongPath.WrapMode.PingPong, 1f, 0.5f)]
	[InlineData(MoveAlongPath.WrapMode.LoopFromFirst, 0.5f, 0f)]
	public void Movers_PathWrapsAtItsEndAsItsModeSays(MoveAlongPath.WrapMode wrap, float x, float y){
		// 2.5 s covers 2.5 units of the 2-unit path. Once stops at (1, 1), and PingPong turns back
		// 0.5 to (1, 0.5). LoopFromFirst restarts at the first point and reaches (0.5, 0). Loop
		// closes back from (1, 1) towards the origin, going 0.5 along the 1.414 diagonal, so each
		// axis is 1 - 0.354 = 0.646.
		MoveAlongPath lift = Path(MoveAlongPath.On.Start, MoveAlongPath.MoveMode.Auto, wrap);
		Engine.Run(2.5f);
		AssertNear(new Vector3(x, y, 0), lift.transform.position);
	}
	
	[Fact]
	public void Movers_FollowersTrackThePlayersBoardPosition(){
		GameObject player = Player(new Vector3(1, 0, 0));
		Transform shadow = Make("Shadow", typeof(FollowPlayer)).transform;
		Transform ghost = Make("Ghost", typeof(DelayedFollowPlayer)).transform;
		Transform chaser = Make("Chaser", new Vector3(5, 0, 0), typeof(MoveTowardsPlayer)).transform;
		chaser.GetComponent<MoveTowardsPlayer>().speed = 1f;
		Rigidbody pusher = Make("Pusher", new Vector3(-5, 0, 0), typeof(Rigidbody), typeof(MoveTowardsPlayerForce)).rigidbody;
		pusher.useGravity = false;
		pusher.GetComponent<MoveTowardsPlayerForce>().speed = 1f;
		Transform backdrop = Make("Backdrop", typeof(PlayersSmoothedVelocity)).transform;
		BlackBoard.Write("Player", "Velocity", new Vector3(6, 0, 0));
		Engine.Step();
		player.transform.position = new Vector3(3, 0, 0);
		Engine.Step();
		// Shadow matches the player in the same step, while ghost lags one step behind.
		Assert.Equal(new Vector3(3, 0, 0), shadow.position);
		Assert.Equal(new Vector3(1, 0, 0), ghost.position);
		Engine.Step();
		Assert.Equal(new Vector3(3, 0, 0), ghost.position);
		Assert.True(backdrop.position.x < 3 && backdrop.position.x > 2.5f);
		
		Engine.Run(1f);
		// The chaser starts at x 5 and moves 1 unit per second, for the run plus three earlier
		// steps that the expected value counts as 1/60 s each.
		AssertNear(new Vector3(4 - 3f / 60, 0, 0), chaser.position);
		Assert.True(pusher.velocity.x > 5f);
		// During recovery both stop: the chaser holds its place and the pusher's velocity no
		// longer changes.
		Dispatcher.SendMessage("Chaser", "EnemyDidStartRecovery", 2f);
		Dispatcher.SendMessage("Pusher", "EnemyDidStartRecovery", 2f);
		Engine.Step(); // the force added last frame still lands
		Vector3 pushed = pusher.velocity;
		Engine.Run(1f);
		AssertNear(new Vector3(4 - 3f / 60, 0, 0), chaser.position);
		Assert.Equal(pushed, pusher.velocity);
		// After recovering, the chaser moves again, 0.5 units in 0.5 s.
		Dispatcher.SendMessage("Chaser", "EnemyDidRecover");
		Engine.Run(0.5f);
		AssertNear(new Vector3(3.5f - 3f / 60, 0, 0), chaser.position);
		Engine.Run(10f);
		AssertNear(new Vector3(0, -3, 0), backdrop.position);
	}
	
	[Fact]
	public void Movers_LinearMoverBouncesOffWhatItHits(){
		Make("Wall", new Vector3(3, 0, 0), typeof(SphereCollider));
		LinearMovement mover = Make("Drone").AddComponent<LinearMovement>();
		mover.randomizeDirection = false;
		mover.initialDirection = Vector3.right;
		mover.speed = 2f;
		// The wall is a default sphere of radius 0.5, so its surface is at x 2.5. After 1 s the
		// drone is at 2; in the next second it goes 0.5 to 2.5 and 1.5 back, ending at 1.
		Engine.Run(1f);
		Assert.Equal(2f, mover.transform.position.x, 1);
		Engine.Run(1f);
		Assert.Equal(1f, mover.transform.position.x, 1);
	}
	
	[Fact]
	public void Movers_RotatorsTurnAndBobbleSwaysAroundItsStart(){
		Transform spinner = Make("Spinner", typeof(Rotate)).transform;
		spinner.GetComponent<Rotate>().speed = 45f;
		Transform needle = Make("Needle", typeof(SetRotationFromDirection)).transform;
		SetRotationFromDirection d = needle.GetComponent<SetRotationFromDirection>();
		d.axis = Vector3.up;
		d.from = "A";
		d.to = "B";
		Transform hook = Make("Player", typeof(SetRotationFromRopeNormal)).transform;
		BlackBoard.Write("Player", "RopeNormal", Vector3.right);
		Transform buoy = Make("Buoy", new Vector3(5, 5, 0), typeof(Bobble)).transform;
		BlackBoard.Write("A", "Position", Vector3.zero);
		// B lies 10 degrees above A, since its y is tan 10 degrees over an x of 1.
		BlackBoard.Write("B", "Position", new Vector3(1, (float)Math.Tan(10 * Math.PI / 180), 0));
		Engine.Run(1f);
		Assert.Equal(45f, spinner.eulerAngles.z, 1);
		Assert.Equal(10f, needle.eulerAngles.z, 1);
		// A rope normal pointing right turns the holder to 270 degrees.
		Assert.Equal(270f, hook.eulerAngles.z, 1);
		Vector3 sway = buoy.position - new Vector3(5, 5, 0);
		// The buoy sways along the line y = -x, by between 0.01 and 0.2 units after 1 s.
		Assert.Equal(-sway.x, sway.y, 4);
		Assert.InRange(sway.y, 0.01f, 0.2f);
		
		BlackBoard.Write("B", "Position", new Vector3(1, -5, 0));
		Engine.Step();
		Assert.Equal(340f, needle.eulerAngles.z, 1);
	}
}
