/*
 * Plays through pickups: attraction to the player, coins, ordered sequences, groups, a pickup that
 * throws its rope and a balloon's dropped reward. It also checks the shuffle and coin-spin
 * helpers. Item builds a trigger pickup on the Playfield layer, Effects builds the hidden flash
 * and shockwave, and StepOnto moves the player onto an item and steps once so the trigger fires.
 * Results are read from listened messages such as DidCollect, from the player's score on the
 * blackboard, and from positions. A collected or hidden item is expected at z -1000.
 */
using UnityEngine;
using Xunit;

public class CollectableTests : SceneTest {
	
	/// <summary>
	/// A trigger pickup on the playfield, its strings and arrays as Unity serializes them (empty,
	/// never null).
	/// </summary>
	static GameObject Item(string name, Vector3 at, GameObject parent = null){
		GameObject item = Make(name, at, typeof(SphereCollider), typeof(Collectable));
		// The group test relies on this nesting, and the group is expected to count its 2
		// children.
		if (parent) item.transform.parent = parent.transform;
		item.layer = LayerMask.NameToLayer("Playfield");
		item.collider.isTrigger = true;
		item.GetComponent<Collectable>().sequenceNotificationDomain = "";
		item.GetComponent<Collectable>().collectionBonusEffects = new Collectable.CollectionBonusEffect[0];
		return item;
	}
	
	/// <summary>
	/// The pickup effects: hidden "flash" and "shockwave" animations under one object; returns both.
	/// </summary>
	static Animation[] Effects(){
		CollectableEffects fx = Make("Effects", new Vector3(5, 5, 0), typeof(CollectableEffects)).GetComponent<CollectableEffects>();
		foreach (string clip in new[] { "flash", "shockwave" }){
			GameObject effect = Make(clip, typeof(Animation));
			effect.transform.parent = fx.transform;
			effect.animation.AddClip(new AnimationClip { name = clip, length = 0.5f }, clip);
			// Each effect starts inactive. The tests expect collection to show both, and 0.6 s
			// later, past the 0.5 s clips, to hide them again.
			effect.active = false;
		}
		fx.flashAnimation = fx.transform.Find("flash").animation;
		fx.shockwaveAnimation = fx.transform.Find("shockwave").animation;
		return new[] { fx.flashAnimation, fx.shockwaveAnimation };
	}
	
	static void StepOnto(GameObject player, GameObject item){
		Vector3 at = item.transform.position;
		// The player takes the item's x and y but keeps z 0.
		player.transform.position = new Vector3(at.x, at.y, 0);
		Engine.Step();
	}
	
	[Fact]
	public void Collectables_AttractedPickupScoresGivesBonusAndPlaysEffects(){
		PlayerTests.MakePlayer(Vector3.zero);
		Collectable star = Item("Star", new Vector3(3, 0, 0)).GetComponent<Collectable>();
		star.isAttractedToPlayer = true;
		star.collectionBonusEffects = new[] { new Collectable.CollectionBonusEffect("shieldState", PlayerStats.AttributeModifierType.Assign, 1f, 10f) };
		Animation[] fx = Effects();
		var got = Listen("Player", "DidCollect");
		// Up to 120 steps, stopping at the first DidCollect, give the attracted star time to cover
		// the 3 units to the player.
		for (int i = 0; i < 120 && got.Count == 0; i++) Engine.Step();
		Assert.Equal("Generic", got[0][1].Read<string>());
		Assert.Equal(100, BlackBoard.Read<int>("Player", "Score"));
		Assert.Equal(-1000f, star.transform.position.z);
		Assert.True(BlackBoard.Read<bool>("Player", "ShieldActive"));
		// The effects object moves from (5, 5) to the origin, where the star was collected.
		Assert.Equal(Vector3.zero, fx[0].transform.parent.position);
		Assert.True(fx[0].gameObject.active && fx[0].isPlaying && fx[1].gameObject.active && fx[1].isPlaying);
		Engine.Run(0.6f);
		Assert.False(fx[0].gameObject.active || fx[1].gameObject.active);
	}
	
	[Fact]
	public void Collectables_CoinsFollowOnlyTheCoinMagnetSparkleAndSkipEffects(){
		GameObject p = PlayerTests.MakePlayer(Vector3.zero);
		Item("Coin", new Vector3(3, 0, 0)).GetComponent<Collectable>().collectableType = Collectable.CollectableType.Coin;
		Animation[] fx = Effects();
		var got = Listen("Player", "DidCollect");
		Engine.Run(2f);
		Assert.Empty(got);
		// Assigning coinAttractionRange 6 for 10 s reaches the coin 3 away, which two seconds
		// without it did not.
		Dispatcher.SendMessage("Player", "SetAttributeModifier", "coinAttractionRange", PlayerStats.AttributeModifierType.Assign, 6f, 10f);
		Engine.Run(1f);
		Assert.Equal("Coin", got[0][2].Read<string>());
		Assert.Equal(1, p.GetComponent<PlayerStats>().coinCollectionEmitter.particleCount);
		Assert.False(fx[0].gameObject.active || fx[1].gameObject.active);
	}
	
	[Fact]
	public void Collectables_SequenceHidesLaterItemsRevealsInOrderAndCompletes(){
		GameObject p = PlayerTests.MakePlayer(Vector3.zero);
		// Made last-first: each Start tells the next item, which must already be listening.
		GameObject c = Item("C", new Vector3(6, 0, 0)), b = Item("B", new Vector3(4, 0, 0)), a = Item("A", new Vector3(2, 0, 0));
		a.GetComponent<Collectable>().nextInSequence = b;
		b.GetComponent<Collectable>().nextInSequence = c;
		var done = Listen("Game", "CollectableSequenceDidComplete");
		Engine.Step();
		// After the first step, every item after the first in the sequence is parked at z -1000.
		Assert.Equal(-1000f, b.transform.position.z);
		Assert.Equal(-1000f, c.transform.position.z);
		StepOnto(p, b);
		// Touching a still-hidden item scores nothing.
		Assert.Equal(0, BlackBoard.Read<int>("Player", "Score"));
		StepOnto(p, a);
		// Collecting A reveals only B; C appears only after B is collected.
		Assert.Equal(0f, b.transform.position.z);
		Assert.Equal(-1000f, c.transform.position.z);
		StepOnto(p, b);
		Assert.Equal(0f, c.transform.position.z);
		Assert.Empty(done);
		StepOnto(p, c);
		Assert.Equal("C", done[0][0].Read<string>());
		// The three collected items together make a score of 300.
		Assert.Equal(300, BlackBoard.Read<int>("Player", "Score"));
	}
	
	[Fact]
	public void Collectables_GroupPaysItsBonusOnceWhenAllChildrenAreCollected(){
		GameObject p = PlayerTests.MakePlayer(Vector3.zero);
		GameObject group = Make("Group", typeof(CollectableGroup));
		group.GetComponent<CollectableGroup>().completeMessageDomain = "Game";
		group.GetComponent<CollectableGroup>().completeMessageName = "GroupDone";
		GameObject g1 = Item("G1", new Vector3(2, 0, 0), group), g2 = Item("G2", new Vector3(4, 0, 0), group);
		var active = Listen("Game", "CollectableGroupDidActivate");
		var done = Listen("Game", "GroupDone");
		// Two steps pass before reading. The activation message's third argument is 2, the number
		// of children.
		Engine.Step(2);
		Assert.Equal(2, active[0][2].Read<int>());
		StepOnto(p, g1);
		Assert.Empty(done);
		StepOnto(p, g2);
		// The completion message comes once, after the last child. The score then includes the
		// group's bonus.
		Assert.Single(done);
		Assert.Equal(2700, BlackBoard.Read<int>("Player", "Score"));
	}
	
	[Fact]
	public void Collectables_RopeCollectableThrowsItsRopeToTheCollectorAndHangsOnIt(){
		GameObject p = PlayerTests.MakePlayer(Vector3.zero);
		p.GetComponent<PlayfieldObject>().isRopable = true;
		GameObject item = Item("Lifeline", new Vector3(0, 3, 0));
		// The kinematic body is expected to turn dynamic once the rope connects, as asserted
		// below.
		item.AddComponent<Rigidbody>().isKinematic = true;
		item.AddComponent<Rope>();
		item.AddComponent<CollectableWithRope>();
		var hooked = Listen("Lifeline", "RopeConnectionSourceDidConnect");
		Engine.Step();
		// Moving up at 3, the player reaches the item 3 above within the second.
		p.rigidbody.velocity = new Vector3(0, 3, 0);
		Engine.Run(1f);
		Assert.Equal("Player", hooked[0][0].Read<string>());
		Assert.False(item.rigidbody.isKinematic);
		Assert.Equal(0f, item.transform.position.z);
		Engine.Run(2f);
		// Hanging on the rope, the item stays between 3 and about 8 units from the player.
		Assert.InRange(Vector3.Distance(item.transform.position, p.transform.position), 3f, 8.01f);
	}
	
	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void DropList_BalloonRewardBobsWhileShownAndLetsGoOnceHidden(bool collect){
		GameObject p = PlayerTests.MakePlayer(Vector3.zero);
		GameObject balloon = Make("Balloon", new Vector3(0, 3, 0), typeof(SphereCollider), typeof(PlayfieldObject), typeof(BalloonEnemy), typeof(DropList));
		balloon.layer = LayerMask.NameToLayer("Playfield");
		balloon.GetComponent<PlayfieldObject>().isRopable = true;
		Make("Body", typeof(Animation)).transform.parent = balloon.transform;
		balloon.GetComponentInChildren<Animation>().clip = new AnimationClip { name = "float", length = 1f };
		GameObject reward = Prefab("Reward", typeof(SphereCollider), typeof(Collectable));
		reward.collider.isTrigger = true;
		reward.GetComponent<Collectable>().sequenceNotificationDomain = "";
		reward.GetComponent<Collectable>().collectionBonusEffects = new Collectable.CollectionBonusEffect[0];
		DropList drops = balloon.GetComponent<DropList>();
		drops.dropList = new[] { new DropList.LootListEntry(reward, 1f) };
		Engine.Step();
		// Throwing the rope at the balloon makes it show its reward, which bobs between y 5.8 and
		// 6.4 after 3.2 s.
		Dispatcher.SendMessage("Player", "ThrowRopeToObject", "Balloon");
		Engine.Run(3.2f);
		Vector3 shown = drops.rewardInstance.transform.position;
		Assert.True(drops.rewardInstance.active);
		Assert.InRange(shown.y, 5.8f, 6.4f);
		if (collect){
			var parked = Listen(balloon.name, "RewardWasCollected");
			StepOnto(p, drops.rewardInstance);
			// Five steps let the collection reach the balloon. It reports RewardWasCollected once
			// and parks at (9000, 9000, 0).
			Engine.Step(5);
			Assert.Single(parked);
			Assert.Equal(new Vector3(9000, 9000, 0), balloon.transform.position);
		} else {
			Engine.Run(2.5f);
			Assert.False(drops.rewardInstance.active);
			// Left alone, the reward hides after 2.5 s more. The balloon stays within 0.5 of the
			// point where the reward was shown.
			Assert.True(Vector3.Distance(shown, balloon.transform.position) < 0.5f);
		}
	}
	
	[Fact]
	public void RandomUtils_ShuffleSometimesLeavesAnIndexInPlace(){
		bool stayed = false;
		// The loop stops at the first order that leaves an index in place. For a uniform shuffle,
		// four of the six orders of three fix an index, so 50 misses in a row are unlikely.
		for (int i = 0; i < 50 && !stayed; i++){
			int[] order = RandomUtils.GetRandomOrder(3);
			stayed = order[0] == 0 || order[1] == 1 || order[2] == 2;
		}
		Assert.True(stayed);
	}
	
	[Theory]
	[InlineData(0f, true)]
	[InlineData(-10f, false)]
	public void AnimationCoin_SpinsEveryTwoSecondsUntilFarBelowTheCamera(float y, bool spinsAgain){
		// The camera is placed at the origin, so the coin at y -10 sits 10 below it.
		BlackBoard.Write("Camera", "Position", Vector3.zero);
		GameObject coin = Make("Coin", new Vector3(0, y, 0), typeof(AnimationCoin));
		Transform face = new GameObject("Face").transform;
		face.parent = coin.transform;
		face.localPosition = Vector3.zero;
		Engine.Run(1.9f);
		Assert.Equal(0f, face.rotation.y);
		Engine.Run(1f);
		// A quaternion y of 1 is a half turn about the y axis, so the spin lands between 1.9 s and
		// 2.9 s.
		Assert.Equal(1f, face.rotation.y, 3);
		Engine.Run(2.3f);
		// By 5.2 s a coin near the camera has started its next spin and moved y off 1. One 10
		// below the camera stays still.
		Assert.Equal(spinsAgain, face.rotation.y < 0.99f);
	}
}
