/*
 * Checks the animated parts of platforms, found by child names such as grab_hook, grab_swirl,
 * grab_breaking, grab_bomb, grab_switch, grab_slippery, guide_gearcw and spool_pulleycw. The
 * platforms are built by PlatformTests.Plat with a PlatformRenderer. Each test hangs those
 * children under the platform and steps the engine. It ropes or releases the platform through
 * Dispatcher messages or PlatformTests.Throw. It then checks active flags, directions, BlackBoard
 * values and DrawParticle or DrawLineBB messages caught by Listen. One theory checks
 * PhysicsUtils.SpringSimple directly.
 */
using UnityEngine;
using Xunit;

public class PlatformPartTests : SceneTest {
	
	/// <summary>
	/// Places the child y units above its parent in world space, so a negative y hangs it below.
	/// </summary>
	static Transform Child(Transform parent, string name, float y = 0){
		Transform child = new GameObject(name).transform;
		child.parent = parent;
		child.position = parent.position + new Vector3(0, y, 0);
		return child;
	}
	
	/// <summary>
	/// The tolerance is 0.001 on the distance between the vectors, and both appear in the failure
	/// message.
	/// </summary>
	static void Near(Vector3 expected, Vector3 actual){
		Assert.True((expected - actual).magnitude < 1e-3f, expected + " != " + actual);
	}
	
	[Fact]
	public void PlatformParts_RopedHookTurnsAlongRopeThenSwingsAndSleeps(){
		PlatformTests.Player(new Vector3(-4, 0, 0));
		Make("RopeRenderer", typeof(RopeRenderer));
		GameObject platform = PlatformTests.Plat("Hook", new Vector3(0, 5, 0), typeof(PlatformRenderer));
		Transform hook = Child(Child(platform.transform, "grab"), "grab_hook");
		GameObject end = Child(hook, "grab_hook_endpoint", -1.5f).gameObject;
		Engine.Step();
		// The endpoint shows only while the hook is roped; HookLength 1.5 is the endpoint's
		// distance below the hook.
		Assert.False(end.active);
		PlatformTests.Throw(platform.transform.position);
		Assert.True(end.active);
		Assert.Equal(1.5f, BlackBoard.Read<float>("Player", "HookLength"), 3);
		Engine.Step(10);
		Vector3 normal = BlackBoard.Read<Vector3>("Player", "RopeNormal");
		Assert.NotEqual(Vector3.zero, normal);
		// After 10 steps the hook faces against the rope normal.
		Near(-normal.normalized, hook.forward);
		Dispatcher.SendMessage("Player", "ReleaseRope");
		Assert.False(end.active);
		Engine.Step();
		// After release the hook swings, so its direction changes between steps; after 3 s more it
		// has come to rest and stays put over 10 steps.
		Vector3 swing = hook.forward;
		Engine.Step(10);
		Assert.NotEqual(swing, hook.forward);
		Engine.Run(3f);
		swing = hook.forward;
		Engine.Step(10);
		Assert.Equal(swing, hook.forward);
	}
	
	[Fact]
	public void Swirl_RopedPlayerIsPulledAroundTheSwirl(){
		GameObject player = PlatformTests.Player(Vector3.zero);
		GameObject platform = PlatformTests.Plat("Swirl", new Vector3(0, 5, 0), typeof(PlatformRenderer));
		Transform swirl = Child(Child(platform.transform, "grab"), "grab_swirl");
		Engine.Step();
		PlatformTests.Throw(platform.transform.position);
		Vector3 was = Vector3.zero;
		for (int i = 0; i < 3; i++){
			Engine.Step(10);
			Assert.NotEqual(was, swirl.forward);
			// While roped, the swirl keeps turning, and the player's velocity is the swirl's
			// forward direction times 7.81 at each check.
			Near(swirl.forward * 7.81f, player.rigidbody.velocity);
			was = swirl.forward;
		}
		Dispatcher.SendMessage("Player", "ReleaseRope");
		// Once the rope is released, the swirl stops turning.
		Quaternion rotation = swirl.rotation;
		Engine.Step(10);
		Assert.Equal(rotation, swirl.rotation);
	}
	
	[Fact]
	public void Breaking_BreaksInPhasesOnlyWhileRopedThenDropsTheRope(){
		GameObject platform = PlatformTests.Plat("Brk", Vector3.zero, typeof(PlatformRenderer));
		Transform grab = Child(platform.transform, "grab_breaking");
		GameObject[] phases = new GameObject[5];
		for (int i = 1; i <= 4; i++){
			phases[i] = Child(grab, "grab_breakpoint" + i).gameObject;
			// Breakpoints 1 to 3 each hold an endpoint i units below them; the fourth has none.
			if (i < 4) Child(phases[i].transform, "grab_breaking_endpoint" + i, -i);
		}
		var particles = Listen("ParticleRenderer", "DrawParticle");
		var released = Listen("Player", "ReleaseRope");
		Engine.Step();
		Assert.True(phases[1].active && !phases[2].active);
		Dispatcher.SendMessage("Brk", "RopeThrownTo", "Player");
		// 3.1 s roped moves from phase 1 to phase 2 with a Spark, and HookLength becomes 2, the
		// depth of endpoint 2.
		Engine.Run(3.1f);
		Assert.True(!phases[1].active && phases[2].active);
		Assert.Equal("Spark", particles[0][1].Read<string>());
		Assert.Equal(2f, BlackBoard.Read<float>("Player", "HookLength"), 3);
		Dispatcher.SendMessage("Brk", "RopeDidRelease", "Player");
		// Once released, the platform stays in phase 2 however long it waits, because breaking
		// goes on only while roped.
		Engine.Run(10f);
		Assert.True(phases[2].active && !phases[3].active);
		Dispatcher.SendMessage("Brk", "RopeThrownTo", "Player");
		// Another 6 s roped reaches phase 4, which has no endpoint: the rope is released once, a
		// MetalShard is drawn and the platform is no longer ropable.
		Engine.Run(6f);
		Assert.True(phases[4].active && !phases[3].active);
		Assert.Single(released);
		Assert.Equal("MetalShard", particles[2][1].Read<string>());
		Assert.False(BlackBoard.Read<bool>("Brk", "IsRopable"));
	}
	
	[Fact]
	public void Bomb_FuseSparksThenExplodesOutOfPlay(){
		GameObject platform = PlatformTests.Plat("Bomb", Vector3.zero, typeof(PlatformRenderer));
		// The fuse sits 1 unit above the bomb, which is where the first spark appears.
		Child(Child(platform.transform, "grab_bomb"), "grab_bomb_fuse", 1);
		var particles = Listen("ParticleRenderer", "DrawParticle");
		var released = Listen("Player", "ReleaseRope");
		Engine.Step();
		Dispatcher.SendMessage("Bomb", "RopeThrownTo", "Player");
		Engine.Run(2.5f);
		Dispatcher.SendMessage("Bomb", "RopeThrownTo", "Player");
		// Between 20 and 26 sparks are expected over the 2.5 s of burning fuse.
		Assert.InRange(particles.Count, 20, 26);
		Assert.Equal(new Vector3(0, 1, 0), particles[0][0].Read<Vector3>());
		Engine.Run(0.6f);
		// 0.6 s later the bomb is inactive, has released the rope once, is no longer ropable and
		// last drew an Explosion; no particles follow in the next second.
		Assert.False(platform.active);
		Assert.Single(released);
		Assert.False(BlackBoard.Read<bool>("Bomb", "IsRopable"));
		int count = particles.Count;
		Assert.Equal("Explosion", particles[count - 1][1].Read<string>());
		Engine.Run(1f);
		Assert.Equal(count, particles.Count);
	}
	
	[Fact]
	public void Switch_PlaysOnAndOffAsTheSwitchPlatformFlips(){
		GameObject platform = PlatformTests.Plat("Sw", Vector3.zero, typeof(SwitchPlatform), typeof(PlatformRenderer));
		Animation animation = Child(platform.transform, "grab_switch").gameObject.AddComponent<Animation>();
		animation.playAutomatically = false;
		animation.AddClip(new AnimationClip { name = "on", length = 1 }, "on");
		animation.AddClip(new AnimationClip { name = "off", length = 1 }, "off");
		Engine.Step();
		// The switch starts on the off clip and plays the on clip once roped.
		Assert.True(animation.IsPlaying("off"));
		Dispatcher.SendMessage("Sw", "RopeThrownTo", "Player");
		Engine.Step();
		Assert.True(animation.IsPlaying("on"));
	}
	
	[Theory]
	[InlineData(1, 0, 2, 0.5f, 1, -1)]
	[InlineData(2, 1, 3, 0.5f, 2, -1.125f)]
	public void PhysicsUtils_SpringStepIsDamped(float distance, float velocity, float force, float damping, float mass, float result){
		// The expected results are -1 for distance 1 at rest with force 2 and mass 1, and -1.125
		// for distance 2, velocity 1, force 3 and mass 2, both with damping 0.5.
		Assert.Equal(result, PhysicsUtils.SpringSimple(distance, velocity, force, damping, mass), 5);
	}
	
	[Theory]
	[InlineData(2, 1, 1)]
	[InlineData(0.5f, 1, 0)]
	[InlineData(2, -1, 0)]
	public void Slippery_LetsGoOnlyWhenTiltedAndDeparting(float normalX, float velocityX, int releases){
		GameObject platform = PlatformTests.Plat("Slip", Vector3.zero, typeof(PlatformRenderer));
		Transform hook = Child(Child(platform.transform, "grab_slippery"), "grab_hook");
		BlackBoard.Write("Player", "RopeNormal", new Vector3(normalX, -1, 0));
		BlackBoard.Write("Player", "Position", new Vector3(3, -3, 0));
		BlackBoard.Write("Player", "Velocity", new Vector3(velocityX, 0, 0));
		var released = Listen("Player", "ReleaseRope");
		Engine.Step();
		// The slippery hook is mirrored on x once set up.
		Assert.Equal(new Vector3(-1, 1, 1), hook.localScale);
		Dispatcher.SendMessage("Slip", "RopeThrownTo", "Player");
		Engine.Step();
		// Only a rope normal x of 2 with a velocity x of 1 releases the rope; a normal x of 0.5 or
		// a velocity of -1 keeps it.
		Assert.Equal(releases, released.Count);
	}
	
	[Fact]
	public void MovingParts_GearsGuideAndSpoolFollowTheMotion(){
		GameObject platform = PlatformTests.Plat("Lift", Vector3.zero, typeof(PlatformRenderer));
		Transform guide = Child(Child(platform.transform, "grab"), "grab_guide");
		Transform gear = Child(guide, "guide_gearcw");
		Transform spool = Child(platform.transform, "spool", 4);
		Transform pulley = Child(spool, "spool_pulleycw");
		var lines = Listen("LineRenderer", "DrawLineBB");
		// The spool 4 units up publishes its position on the LiftSpool board, and the line drawing
		// names that board.
		Engine.Step(2);
		Assert.Equal(new Vector3(0, 4, 0), BlackBoard.Read<Vector3>("LiftSpool", "Position"));
		Assert.Equal("LiftSpool", lines[0][1].Read<string>());
		Quaternion gearAt = gear.rotation, pulleyAt = pulley.rotation;
		for (int i = 0; i < 30; i++){
			// Moving 0.1 right per step for 30 steps turns the guide to face right and spins the
			// gear and pulley, while the spool keeps its world position (0, 4, 0).
			platform.transform.position += new Vector3(0.1f, 0, 0);
			Engine.Step();
		}
		Near(Vector3.right, guide.forward);
		Assert.NotEqual(gearAt, gear.rotation);
		Assert.NotEqual(pulleyAt, pulley.rotation);
		Assert.Equal(new Vector3(0, 4, 0), spool.position);
		gearAt = gear.rotation;
		// Once the platform stops moving, the gear stops turning too.
		Engine.Step(10);
		Assert.Equal(gearAt, gear.rotation);
	}
}
