/*
 * Scene tests for the enemy behaviours: a roped balloon that rises, becomes a reward and returns;
 * a beehive sending bees at whoever ropes it; and generators, parasites, walkers, perimeter
 * guards, the love log and throwers. Each test builds a player and an enemy with the shared
 * helpers and sets inspector fields before the first engine step. It then advances simulated time
 * and checks positions, blackboard flags such as IsLethal and IsRopeConnected, and recorded
 * messages. Most timed checks come in pairs, one just before and one just after the moment a
 * behaviour should change.
 */
using System;
using UnityEngine;
using Xunit;

public class EnemyTests : SceneTest {
	
	// A lethal, ropable balloon with its animated asset child.
	static GameObject Balloon(Vector3 at, params Type[] more){
		// The balloon sits on the "Playfield" layer and is both ropable and lethal. Its
		// "balloon_asset" child is made at the same point, so parenting leaves it at a local
		// position of zero. Extra components are added last, once the balloon is fully built.
		GameObject b = Make("Balloon", at, typeof(SphereCollider), typeof(PlayfieldObject), typeof(BalloonEnemy));
		b.layer = LayerMask.NameToLayer("Playfield");
		PlayfieldObject o = b.GetComponent<PlayfieldObject>();
		o.isRopable = o.isLethal = true;
		Animation look = Make("balloon_asset", at, typeof(Animation)).GetComponent<Animation>();
		look.clip = new AnimationClip { name = "float", length = 1f };
		look.transform.parent = b.transform;
		foreach (Type t in more) b.AddComponent(t);
		return b;
	}
	
	[Fact]
	public void Enemies_BalloonRopedRisesTurnsIntoRewardAndComesBack(){
		Player(Vector3.zero, typeof(Rope));
		GameObject balloon = Balloon(new Vector3(4, 0, 0), typeof(DropList), typeof(MoveTowardsPlayer));
		DropList drop = balloon.GetComponent<DropList>();
		// One loot entry with the Coin prefab and 1f; the next test uses 0f with empty drops
		// allowed and gets no reward.
		drop.dropList = new[] { new DropList.LootListEntry(Prefab("Coin"), 1f) };
		MoveTowardsPlayer mover = balloon.GetComponent<MoveTowardsPlayer>();
		mover.speed = 0.5f;
		// At speed 0.5 the mover brings the balloon from x = 4 to 3.5 in one second, towards the
		// player at the origin.
		Engine.Run(1f);
		Assert.True(BlackBoard.Read<bool>("Balloon", "IsLethal"));
		Assert.Equal(3.5f, balloon.transform.position.x, 1);
		
		// One second after the throw the rope is connected, the balloon is harmless, its mover is
		// off and it has risen to y = 1.
		Dispatcher.SendMessage("Player", "ThrowRopeToObject", "Balloon");
		Engine.Run(1f);
		Assert.True(BlackBoard.Read<bool>("Player", "IsRopeConnected"));
		Assert.False(BlackBoard.Read<bool>("Balloon", "IsLethal"));
		Assert.False(mover.enabled);
		Assert.Equal(1f, balloon.transform.position.y, 1);
		
		// About 2.1 s later the rope is gone and the balloon is parked beyond x = 8999, leaving an
		// active reward near (3.4, 3.1, 0).
		Engine.Run(2.1f);
		Assert.False(BlackBoard.Read<bool>("Player", "IsRopeConnected"));
		Assert.True(balloon.transform.position.x > 8999f);
		Assert.True(drop.rewardInstance.active);
		Vector3 reward = drop.rewardInstance.transform.position;
		Assert.True(Vector3.Distance(reward, new Vector3(3.4f, 3.1f, 0)) < 0.2f);
		
		// Two seconds on, the reward is hidden and the balloon is back within 0.5 of it, lethal,
		// ropable and moving, with its asset's scale restored to one.
		Engine.Run(2f);
		Assert.False(drop.rewardInstance.active);
		Assert.True(BlackBoard.Read<bool>("Balloon", "IsLethal"));
		Assert.True(mover.enabled);
		Assert.True(Vector3.Distance(balloon.transform.position, reward) < 0.5f);
		Assert.True(BlackBoard.Read<bool>("Balloon", "IsRopable"));
		Assert.Equal(Vector3.one, balloon.transform.GetChild(0).localScale);
	}
	
	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void Enemies_BalloonWithNoRewardComesBackWhereItTransformedAndMovesAgain(bool emptyDropList){
		Player(Vector3.zero, typeof(Rope));
		GameObject balloon = Balloon(new Vector3(4, 0, 0), typeof(MoveTowardsPlayer));
		if (emptyDropList){
			DropList drop = balloon.AddComponent<DropList>();
			drop.allowEmptyDrops = true;
			drop.dropList = new[] { new DropList.LootListEntry(Prefab("Coin"), 0f) };
		}
		Engine.Step();
		Dispatcher.SendMessage("Player", "ThrowRopeToObject", "Balloon");
		Engine.Run(3.2f);
		Assert.True(balloon.transform.position.x > 8999f);
		Engine.Run(2f);
		Assert.True(balloon.GetComponent<MoveTowardsPlayer>().enabled);
		Assert.True(Vector3.Distance(balloon.transform.position, new Vector3(4, 3, 0)) < 0.2f);
	}
	
	// The mended fault: StartRecovery's timer now ends the recovery (EnemyDidRecover) after recoveryTime.
	[Fact]
	public void Enemies_BalloonReleasedFromRopeMovesAgainAfterRecoveryTime(){
		GameObject balloon = Balloon(new Vector3(6, 0, 0), typeof(Attractor));
		BalloonEnemy enemy = balloon.GetComponent<BalloonEnemy>();
		// With upSpeed at 0 the balloon does not rise, so its x alone shows the pull towards the
		// player and the wait after release.
		enemy.upSpeed = 0f;
		enemy.recoveryTime = 1f;
		Attractor attractor = balloon.GetComponent<Attractor>();
		// The balloon's negative attractor and the player's attractor (range 10, strength 36) draw
		// the roped balloon left from x = 6, below 5.8 within half a second.
		attractor.polarity = Attractor.Polarity.Negative;
		attractor.isMovableByAttractionForce = true;
		Attractor pull = Player(Vector3.zero, typeof(Rope), typeof(Attractor)).GetComponent<Attractor>();
		pull.attractionRange = 10f;
		pull.attractionStrength = 36f;
		var recovered = Listen("Balloon", "EnemyDidRecover");
		Engine.Step();
		
		Dispatcher.SendMessage("Player", "ThrowRopeToObject", "Balloon");
		Engine.Run(0.5f);
		Dispatcher.SendMessage("Player", "ReleaseRope");
		float x = balloon.transform.position.x;
		Assert.True(x < 5.8f);
		// recoveryTime is 1 s: 0.9 s after release the balloon has not moved and no
		// EnemyDidRecover has come; by 1.4 s it has recovered once and moved more than 0.3 further
		// left.
		Engine.Run(0.9f);
		Assert.Equal(x, balloon.transform.position.x);
		Assert.Empty(recovered);
		Engine.Run(0.5f);
		Assert.Single(recovered);
		Assert.True(balloon.transform.position.x < x - 0.3f);
	}
	
	[Fact]
	public void Enemies_BeehiveSendsBeesAtRoperOneASecondAndCallsThemBack(){
		Player(Vector3.zero, typeof(Rope));
		GameObject hive = Make("Beehive", new Vector3(5, 0, 0), typeof(PlayfieldObject), typeof(EnemyBeehive));
		hive.layer = LayerMask.NameToLayer("Playfield");
		hive.GetComponent<PlayfieldObject>().isRopable = true;
		// Bees start kinematic, without gravity and light, at (5, 1, 0) above the hive; a bee
		// still kinematic has not been launched.
		Rigidbody[] bees = new Rigidbody[2];
		for (int i = 0; i < 2; i++){
			bees[i] = Make("Bee" + i, new Vector3(5, 1, 0), typeof(EnemyBee)).rigidbody;
			bees[i].isKinematic = true;
			bees[i].useGravity = false;
			bees[i].mass = 0.01f;
		}
		hive.GetComponent<EnemyBeehive>().bees = new[] { bees[0].transform, bees[1].transform };
		Engine.Step(2);
		
		Dispatcher.SendMessage("Player", "ThrowRopeToObject", "Beehive");
		// Half a second after the throw only Bee0 is launched and lethal, already left of x = 4.9;
		// Bee1 follows within the next second.
		Engine.Run(0.5f);
		Assert.True(BlackBoard.Read<bool>("Bee0", "IsLethal"));
		Assert.True(bees[0].transform.position.x < 4.9f);
		Assert.False(BlackBoard.Read<bool>("Bee1", "IsLethal"));
		Assert.True(bees[1].isKinematic);
		Engine.Run(1f);
		Assert.True(BlackBoard.Read<bool>("Bee1", "IsLethal"));
		
		// After release the bees stay lethal for about three seconds, true at 2.9 s and false by
		// 3.1 s, then return to (5, 1, 0) and turn kinematic again.
		Dispatcher.SendMessage("Player", "ReleaseRope");
		Engine.Run(2.9f);
		Assert.True(BlackBoard.Read<bool>("Bee0", "IsLethal"));
		Engine.Run(0.2f);
		Assert.False(BlackBoard.Read<bool>("Bee0", "IsLethal"));
		Assert.False(BlackBoard.Read<bool>("Bee1", "IsLethal"));
		Engine.Run(10f);
		Assert.Equal(new Vector3(5, 1, 0), bees[0].transform.position);
		Assert.True(bees[0].isKinematic);
	}
	
	[Theory]
	[InlineData(EnemyGenerator.GeneratorType.Timed)]
	[InlineData(EnemyGenerator.GeneratorType.OnMessageReceipt)]
	public void Enemies_GeneratorActivatesChildrenInTurnUpToItsLimit(EnemyGenerator.GeneratorType type){
		GameObject generator = Make("Generator", typeof(EnemyGenerator));
		EnemyGenerator g = generator.GetComponent<EnemyGenerator>();
		g.generatorType = type;
		g.generationTime = 1f;
		// With limit 2 and three inactive children, the counts after seconds 1, 2 and 3 are 1, 2
		// and 2.
		g.generationLimit = 2;
		GameObject[] enemies = new GameObject[3];
		for (int i = 0; i < 3; i++){
			enemies[i] = Make("Enemy" + i);
			enemies[i].transform.parent = generator.transform;
			enemies[i].active = false;
		}
		var generated = Listen("Generator", "GeneratorDidGenerateEnemy");
		var told = Listen("Enemy1", "WasGeneratedByGenerator");
		Engine.Step();
		for (int second = 1; second <= 3; second++){
			Engine.Run(1f);
			// A Timed generator needs no message; an OnMessageReceipt generator is driven once a
			// second by Generate.
			if (type == EnemyGenerator.GeneratorType.OnMessageReceipt) Dispatcher.SendMessage("Generator", "Generate");
			Assert.Equal(Math.Min(second, 2), generated.Count);
		}
		// Children are activated in their child order, Enemy0 then Enemy1, and each is told the
		// generator's name; Enemy2 stays inactive at the limit.
		Assert.Equal(new[] { "Enemy0", "Enemy1" }, generated.ConvertAll(d => d[0].Read<string>()));
		Assert.Equal("Generator", told[0][0].Read<string>());
		Assert.True(enemies[1].active);
		Assert.False(enemies[2].active);
	}
	
	[Fact]
	public void Enemies_ParasiteRopesNearPlayerThenFallsAndDiesWhenReleased(){
		Player(new Vector3(3, 0, 0)).GetComponent<PlayfieldObject>().isRopable = true;
		GameObject parasite = Make("Parasite", new Vector3(-3, 0, 0), typeof(SphereCollider), typeof(Rope), typeof(ParasiteEnemy));
		parasite.rigidbody.useGravity = false;
		// The player is 6 units from the parasite at x = -3, beyond its range of 5, so nothing is
		// thrown; moved to x = -1 it is 4 units away and throws its rope at the player.
		parasite.GetComponent<ParasiteEnemy>().range = 5f;
		var thrown = Listen("Rope", "RopeThrownTo");
		var died = Listen("Parasite", "Died");
		Engine.Step(2);
		Assert.Empty(thrown);
		
		parasite.transform.position = new Vector3(-1, 0, 0);
		Engine.Step(2);
		Assert.Equal(new[] { "Parasite", "Player" }, Array.ConvertAll(thrown[0], d => d.Read<string>()));
		Assert.True(parasite.rigidbody.useGravity);
		
		// Once released it shrinks below half size by 1.5 s without dying, then sends Died once by
		// 2 s and is inactive.
		Dispatcher.SendMessage("Parasite", "ReleaseRope");
		Engine.Run(1.5f);
		Assert.Empty(died);
		Assert.True(parasite.transform.localScale.x < 0.5f);
		Engine.Run(0.5f);
		Assert.Single(died);
		Assert.False(parasite.active);
	}
	
	[Fact]
	public void Enemies_WalkerWalksTheGroundAndJumpsOnlyAtPlayerAhead(){
		MainCamera();
		GameObject ground = Make("Ground", new Vector3(0, -10, 0), typeof(SphereCollider));
		ground.layer = LayerMask.NameToLayer("LevelGeometry");
		// The ground sphere has its centre at y = -10 with radius 9.6, so its top is at y = -0.4
		// below the walker at the origin.
		ground.GetComponent<SphereCollider>().radius = 9.6f;
		GameObject player = Player(new Vector3(-20, 0, 0));
		GameObject walker = Make("Walker", typeof(Rigidbody), typeof(EnemyWalking));
		walker.rigidbody.isKinematic = true;
		walker.rigidbody.useGravity = false;
		walker.GetComponent<EnemyWalking>().assetLinkName = "asset";
		Animation look = Make("asset", typeof(Animation)).GetComponent<Animation>();
		look.transform.parent = walker.transform;
		foreach (string clip in new[] { "walk", "jump", "idle" }) look.AddClip(new AnimationClip { name = clip, length = 1f, wrapMode = WrapMode.Loop }, clip);
		Engine.Run(1f);
		// The walker walks left one unit a second, from x = 0 to about -1.
		Assert.Equal(-1f, walker.transform.position.x, 1);
		// At x = 0.5 the player is behind the leftward walker, so it keeps walking.
		player.transform.position = new Vector3(0.5f, 0, 0);
		Engine.Run(0.5f);
		Assert.True(look.IsPlaying("walk"));
		
		// At x = -3.5 the player is ahead on the left: the walker idles for a moment without
		// gravity, then jumps up and to the left with gravity on.
		player.transform.position = new Vector3(-3.5f, 0, 0);
		Engine.Run(0.3f);
		Assert.True(look.IsPlaying("idle"));
		Assert.False(walker.rigidbody.useGravity);
		Engine.Run(0.2f);
		Assert.True(look.IsPlaying("jump"));
		Assert.True(walker.rigidbody.useGravity);
		Assert.True(walker.rigidbody.velocity.x < 0 && walker.rigidbody.velocity.y > 0);
	}
	
	[Theory]
	[InlineData(PerimeterDefenceEnemy.ChaseType.Normal, -1)]
	[InlineData(PerimeterDefenceEnemy.ChaseType.Reverse, 1)]
	public void Enemies_PerimeterGuardChasesOrFleesPlayerInRangeAndGoesHome(PerimeterDefenceEnemy.ChaseType chase, int way){
		GameObject player = Player(new Vector3(-10, 0, 0));
		GameObject guard = Make("Guard", typeof(PerimeterDefenceEnemy));
		// The child is made only to exist under the guard, with the name as it stands.
		Make("char_bighitler").transform.parent = guard.transform;
		PerimeterDefenceEnemy p = guard.GetComponent<PerimeterDefenceEnemy>();
		p.chaseType = chase;
		p.defenceRange = 5f;
		p.movementSpeed = 1f;
		var shout = Listen("Game", "HitlerDetectedPlayer");
		// The player at x = -10 is beyond the 5-unit range, so the guard stays at the origin.
		Engine.Run(1f);
		Assert.Equal(Vector3.zero, guard.transform.position);
		
		// At x = -4 the player is in range: in one second at speed 1, Normal moves the guard to x
		// = -1 and Reverse to x = 1, and the detection message is sent once.
		player.transform.position = new Vector3(-4, 0, 0);
		Engine.Run(1f);
		Assert.Equal(way, guard.transform.position.x, 1);
		Assert.Single(shout);
		
		// Out of range again, the guard is home at the origin within 1.5 s, with no second
		// detection message.
		player.transform.position = new Vector3(-10, 0, 0);
		Engine.Run(1.5f);
		Assert.Equal(Vector3.zero, guard.transform.position);
		Assert.Single(shout);
	}
	
	[Fact]
	public void Enemies_LoveLogHoldsPlayerEightSecondsThenSwingsAwayAndThrowsAgain(){
		MainCamera();
		GameObject player = Player(new Vector3(8, 0, 0));
		player.GetComponent<PlayfieldObject>().isRopable = true;
		foreach (string name in new[] { "Stump", "Branch" }){
			// The stump is at (0, 2, 0) and the branch at (-3, 0, 0), both ropable on the
			// "Playfield" layer, beside the log at the origin.
			GameObject perch = Make(name, new Vector3(name == "Stump" ? 0 : -3, name == "Stump" ? 2 : 0, 0), typeof(SphereCollider), typeof(PlayfieldObject));
			perch.layer = LayerMask.NameToLayer("Playfield");
			perch.GetComponent<PlayfieldObject>().isRopable = true;
		}
		GameObject log = Make("Log", typeof(Rope), typeof(EnemyLoveLog));
		log.rigidbody.useGravity = false;
		log.transform.parent = Make("Tree").transform;
		var roped = Listen("Log", "RopeConnectionSourceDidConnect");
		Engine.Step();
		// With the player at x = 8, the first step ropes the stump.
		Assert.Equal("Stump", roped[0][0].Read<string>());
		player.transform.position = new Vector3(3, 0, 0);
		// Once the player is at x = 3, the log ropes it within 2.1 s and leaves its Tree parent.
		Engine.Run(2.1f);
		Assert.Equal("Player", roped[1][0].Read<string>());
		Assert.Null(log.transform.parent);
		// The player is held with no new connection for the next 7.8 s; the branch is roped within
		// 0.4 s after that.
		Engine.Run(7.8f);
		Assert.Equal(2, roped.Count);
		Engine.Run(0.4f);
		Assert.Equal("Branch", roped[2][0].Read<string>());
		// After the branch, 4.6 s pass with no new throw, and a fourth connection follows within
		// 0.5 s.
		Engine.Run(4.6f);
		Assert.Equal(3, roped.Count);
		Engine.Run(0.5f);
		Assert.Equal(4, roped.Count);
	}
	
	[Fact]
	public void Enemies_LoveLogWhoseFirstThrowRopesThePlayerHoldsIt(){
		MainCamera();
		Player(new Vector3(3, 0, 0)).GetComponent<PlayfieldObject>().isRopable = true;
		GameObject log = Make("Log", typeof(Rope), typeof(EnemyLoveLog));
		log.rigidbody.useGravity = false;
		log.transform.parent = Make("Tree").transform;
		Engine.Step();
		// With the player the only ropable object, the first throw ropes it and the log leaves the
		// Tree at once.
		Assert.Equal("Player", BlackBoard.Read<string>("Log", "RopeConnectionTarget"));
		Assert.Null(log.transform.parent);
	}
	
	[Fact]
	public void Enemies_VerticalWalkerTurnsAtTheLedge(){
		GameObject ground = Make("Ground", new Vector3(0, -2.2f, 0), typeof(SphereCollider));
		ground.layer = LayerMask.NameToLayer("LevelGeometry");
		// The ground's top is at y = -0.2, just under the walker at the origin.
		ground.GetComponent<SphereCollider>().radius = 2f;
		GameObject walker = Make("Walker", typeof(Rigidbody), typeof(EnemyWalkingVertical));
		walker.rigidbody.isKinematic = true;
		walker.rigidbody.useGravity = false;
		walker.GetComponent<EnemyWalkingVertical>().assetLinkName = "asset";
		Animation look = Make("asset", typeof(Animation)).GetComponent<Animation>();
		look.transform.parent = walker.transform;
		foreach (string clip in new[] { "walk", "jump", "idle" }) look.AddClip(new AnimationClip { name = clip, length = 1f }, clip);
		Engine.Run(0.5f);
		// After 0.5 s the walker is at x = -0.5 facing with scale +1; by 1.2 s it is back at about
		// x = 0 with scale -1. At one unit a second this fits a turn near x = -0.6.
		Assert.Equal(-0.5f, walker.transform.position.x, 1);
		Assert.Equal(1f, walker.transform.localScale.x);
		Engine.Run(0.7f);
		Assert.Equal(0f, walker.transform.position.x, 1);
		Assert.Equal(-1f, walker.transform.localScale.x);
	}
	
	[Theory]
	[InlineData(EnemyThrower.ThrowerType.Fire, "Firethrower")]
	[InlineData(EnemyThrower.ThrowerType.Steam, "Steamthrower")]
	public void Enemies_ThrowerEmitsItsParticlesFromTheEmitterEveryFrame(EnemyThrower.ThrowerType type, string particle){
		GameObject thrower = Make("Thrower", typeof(EnemyThrower));
		thrower.GetComponent<EnemyThrower>().throwerType = type;
		Transform arm = Make("firethrower_arm").transform;
		arm.parent = thrower.transform;
		Make("fire_emitter", new Vector3(2, 1, 0)).transform.parent = arm;
		var drawn = Listen("ParticleRenderer", "DrawParticle");
		// One DrawParticle per step over three steps; the third carries the emitter's position (2,
		// 1, 0), the particle name for the thrower type and the direction Vector3.left.
		Engine.Step(3);
		Assert.Equal(3, drawn.Count);
		Assert.Equal(new Vector3(2, 1, 0), drawn[2][0].Read<Vector3>());
		Assert.Equal(particle, drawn[2][1].Read<string>());
		Assert.Equal(Vector3.left, drawn[2][2].Read<Vector3>());
	}
}
