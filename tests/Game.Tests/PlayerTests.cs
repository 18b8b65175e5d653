/*
 * Scene tests for the player's stats: rope scoring and combos, harpoons spent on lethal targets,
 * shield and death, par time, finishing a level and tricks. MakePlayer builds the player with
 * gravity off unless asked, and Hook builds ropable, optionally lethal, targets by name. The tests
 * throw through "ThrowRopeToObject" with a target name. They read Score, HarpoonCount and
 * ShieldActive from the player's blackboard entries.
 */
using UnityEngine;
using Xunit;

public class PlayerTests : SceneTest {
	
	/// <summary>
	/// The player as the game's scene held it: "Player" beside "Britney" under a parent, and the
	/// main camera seeing y -5..5.
	/// </summary>
	internal static GameObject MakePlayer(Vector3 at, bool gravity = false){
		MainCamera();
		GameObject p = ScenePlayer(at, typeof(Rope), typeof(PlayfieldObject), typeof(PlayerStats));
		p.rigidbody.useGravity = gravity;
		PlayerStats s = p.GetComponent<PlayerStats>();
		s.hitPrefab = Engine.Prefab(new GameObject("Hit"));
		s.scoreFloaterPrefabs = new[] { Engine.Prefab(new GameObject("Floater100")) };
		s.scoreFloaterScores = new[] { 100 };
		s.comboScores = new[] { 100, 200, 300 };
		s.coinCollectionEmitter = new GameObject("CoinSparks").AddComponent<ParticleEmitter>();
		s.coinCollectionEmitter.emit = false;
		return p;
	}
	
	/// <summary>
	/// Types in more are added before the layer and the ropable and lethal flags are set.
	/// </summary>
	static GameObject Hook(string name, Vector3 at, bool lethal = false, params System.Type[] more){
		GameObject h = Make(name, at, typeof(SphereCollider), typeof(PlayfieldObject));
		foreach (System.Type t in more) h.AddComponent(t);
		h.layer = LayerMask.NameToLayer("Playfield");
		h.GetComponent<PlayfieldObject>().isRopable = true;
		h.GetComponent<PlayfieldObject>().isLethal = lethal;
		return h;
	}
	
	static void Send(string domain, string message, params object[] args){
		Dispatcher.SendMessage(domain, message, args);
	}
	
	[Fact]
	public void Player_SpawnsScoresRopeComboDiesToEnemyAndFallsIntoFire(){
		// Gravity is on here so the dead player can drop out of view.
		GameObject p = MakePlayer(Vector3.zero, true);
		Hook("Hook", new Vector3(0, 3, 0));
		GameObject enemy = Hook("Enemy", new Vector3(10, 0, 0), true);
		enemy.collider.isTrigger = true;
		GameObject fire = Make("Fire", typeof(ParticleEmitter), typeof(Fire));
		ParticleEmitter flames = fire.GetComponent<Fire>().fireEmitter = fire.GetComponent<ParticleEmitter>();
		flames.emit = false;
		var spawned = Listen("Player", "PlayerDidSpawn");
		var fires = Listen("Fire", "EmitDidStart");
		var died = Listen("Player", "PlayerDidDie");
		var screen = Listen("UI", "ShowScreen");
		Engine.Step();
		Assert.Single(spawned);
		
		Send("Player", "ThrowRopeToObject", "Hook");
		// The first connection scores the first combo value, 100. Its floater is parented under an
		// object named for that score.
		Assert.Equal(100, BlackBoard.Read<int>("Player", "Score"));
		Assert.NotNull(GameObject.Find("ScoreFloater 100").transform.Find("Floater100(Clone)"));
		
		// Moving the lethal trigger onto the player kills it. Within 2.5 s the player is expected
		// to fall below y -5, the bottom of the camera's view, and to raise the fire once.
		enemy.transform.position = p.transform.position;
		Engine.Run(2.5f);
		Assert.True(p.transform.position.y < -5f);
		Assert.Single(fires);
		Assert.Equal(0, flames.particleCount);
		Assert.NotEmpty(died);
		Assert.Equal("RestartLevel", screen[0][0].Read<string>());
	}
	
	[Fact]
	public void Player_ConnectionCombosChainInWindowAndLethalTargetsCostHarpoons(){
		GameObject p = MakePlayer(Vector3.zero);
		Hook("A", new Vector3(0, 3, 0));
		Hook("B", new Vector3(3, 0, 0), true).collider.isTrigger = true;
		Hook("C", new Vector3(-3, 0, 0));
		var hits = Listen("Player", "HitEnemy");
		var scores = Listen("Player", "ScoreDidChange");
		var combo = Listen("Player", "DidContinueCombo");
		var harpoons = Listen("Player", "DidConsumeHarpoon");
		Engine.Step();
		Send("Player", "ThrowRopeToObject", "A");
		Engine.Step();
		Send("Player", "ThrowRopeToObject", "B");
		Engine.Run(0.5f);
		Send("Player", "ThrowRopeToObject", "C");
		Send("Player", "ThrowRopeToObject", "A");
		// Four throws produce only three score changes. The step from 100 to 300 on B matches the
		// second combo score of 200.
		Assert.Equal(new[] { 100, 300, 400 }, scores.ConvertAll(d => d[0].Read<int>()));
		Assert.Equal(1, combo[0][0].Read<int>());
		// Roping the lethal B is expected to report 2 through DidConsumeHarpoon. After a second
		// throw to B the count on the blackboard reads 1.
		Assert.Equal(2, harpoons[0][0].Read<int>());
		Send("Player", "ThrowRopeToObject", "B");
		// Moving onto the roped lethal trigger must not count as hitting an enemy.
		p.transform.position = new Vector3(2.5f, 0, 0);
		Engine.Step();
		Assert.Equal(1, BlackBoard.Read<int>("Player", "HarpoonCount"));
		Assert.Empty(hits);
	}
	
	[Fact]
	public void Player_ShieldAbsorbsOneHitThenGraceThenDeath(){
		MakePlayer(Vector3.zero);
		var destroyed = Listen("Player", "RopeDidDestroy");
		Engine.Step();
		// Assigns shieldState 1 for 60 s through the attribute modifier.
		Send("Player", "SetAttributeModifier", "shieldState", PlayerStats.AttributeModifierType.Assign, 1f, 60f);
		Assert.True(BlackBoard.Read<bool>("Player", "ShieldActive"));
		Send("Player", "HitEnemy");
		// The first hit is absorbed. The hit 1.9 s later must not destroy the rope, but one 2.1 s
		// after the first does, so the grace ends between those two times.
		Engine.Run(1.9f);
		Send("Player", "HitEnemy");
		Assert.False(BlackBoard.Read<bool>("Player", "ShieldActive"));
		Assert.Empty(destroyed);
		Engine.Run(0.2f);
		Send("Player", "HitEnemy");
		Assert.Single(destroyed);
	}
	
	[Fact]
	public void Player_ParTimeCountsFromFirstThrowAndReportsOnce(){
		MakePlayer(Vector3.zero);
		BlackBoard.Write("Game", "LevelParTime", 2f);
		var half = Listen("Game", "ParTimeHalfWayPassed");
		var over = Listen("Game", "ParTimeElapsed");
		// Par time is 2 s. Three seconds before any throw must not start it counting.
		Engine.Run(3f);
		Assert.Empty(half);
		Send("Player", "DidThrowInitialRope");
		// From the first throw the halfway mark is at 1 s, passed by 1.1 s. The 2 s mark is passed
		// by 3.1 s, and each is reported once.
		Engine.Run(1.1f);
		Assert.Single(half);
		Assert.Empty(over);
		Engine.Run(2f);
		Assert.Single(half);
		Assert.Single(over);
	}
	
	[Fact]
	public void Player_FinishRopeStopsControlsAndEndOfLevelDrawsPlayerInAndShrinks(){
		GameObject p = MakePlayer(Vector3.zero);
		p.AddComponent<PlayerScaleDown>();
		Hook("Goal", new Vector3(0, 4, 0), false, typeof(LevelFinishPlatform));
		GameObject eol = Make("EOL", new Vector3(2, 0, 0), typeof(EndOfLevel), typeof(PlayfieldObject));
		eol.collider.isTrigger = true;
		var controls = Listen("Game", "DisableControls");
		var ropeGone = Listen("Player", "RopeDidDestroy");
		Engine.Step(2);
		// A stray rigidbody placed in the end-of-level trigger must leave the player
		// non-kinematic.
		Make("Bee", eol.transform.position, typeof(SphereCollider), typeof(Rigidbody)).rigidbody.useGravity = false;
		Engine.Step();
		Assert.False(p.rigidbody.isKinematic);
		Send("Player", "ThrowRopeToObject", "Goal");
		// Roping the finish platform disables controls at once.
		Assert.Single(controls);
		p.rigidbody.velocity = new Vector3(3, 0, 0);
		// Pushed toward the trigger at x 2, within 1.5 s the player is expected to lose its rope,
		// be snapped to the trigger's position, made kinematic and deactivated.
		Engine.Run(1.5f);
		Assert.Single(ropeGone);
		Assert.True(p.rigidbody.isKinematic);
		Assert.False(p.active);
		Assert.Equal(eol.transform.position, p.transform.position);
	}
	
	[Fact]
	public void Tricks_FreefallBetweenRopesAndSwingReversal(){
		GameObject p = MakePlayer(new Vector3(-3, 0, 0));
		p.AddComponent<TrickController>();
		Hook("Top", new Vector3(-3, 3, 0));
		Hook("Low", new Vector3(-3, -17, 0));
		Hook("Swing", new Vector3(0, 0, 0));
		var tricks = Listen("Player", "DidExecuteTrick");
		Engine.Step();
		Send("Player", "ThrowRopeToObject", "Top");
		Send("Player", "ReleaseRope");
		// Released at y 0 and roped again from y -20, the trick is expected to be Freefall with a
		// value of 20, the height fallen.
		p.transform.position = new Vector3(-3, -20, 0);
		Send("Player", "ThrowRopeToObject", "Low");
		Assert.Equal("Freefall", tricks[0][0].Read<string>());
		Assert.Equal(20f, tricks[0][1].Read<float>(), 3);
		
		p.transform.position = new Vector3(-3, 0, 0);
		Send("Player", "ThrowRopeToObject", "Swing");
		// Moves the player around the Swing hook at radius 3. Angle -90 is (-3, 0), the start
		// point, and 90 is (3, 0). A one-way 180-degree sweep must raise no trick.
		for (int a = -90; a <= 90; a += 10){
			p.transform.position = Quaternion.AngleAxis(a, Vector3.forward) * Vector3.down * 3f;
			Engine.Step();
		}
		Assert.Single(tricks);
		// Stepping back from 90 to 80 is expected to report Reverse Orbit with the 180 degrees
		// swept.
		p.transform.position = Quaternion.AngleAxis(80, Vector3.forward) * Vector3.down * 3f;
		Engine.Step();
		Assert.Equal("Reverse Orbit", tricks[1][0].Read<string>());
		Assert.Equal(180f, tricks[1][1].Read<float>(), 1);
		// Swinging back down to -90 and releasing reports Orbit with another 180 degrees.
		for (int a = 70; a >= -90; a -= 10){
			p.transform.position = Quaternion.AngleAxis(a, Vector3.forward) * Vector3.down * 3f;
			Engine.Step();
		}
		Send("Player", "ReleaseRope");
		Assert.Equal("Orbit", tricks[2][0].Read<string>());
		Assert.Equal(180f, tricks[2][1].Read<float>(), 1);
	}
}
