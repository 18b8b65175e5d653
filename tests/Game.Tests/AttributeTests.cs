/*
 * Checks the player's attribute modifiers, whether sent as SetAttributeModifier messages or
 * granted by a pickup. It reads the values they drive from the blackboard before and after each
 * modifier's duration runs out. The tests step the engine past each duration and expect every
 * value to fall back to its base once no modifier is left.
 */
using UnityEngine;
using Xunit;
using Mod = PlayerStats.AttributeModifierType;

public class AttributeTests : SceneTest {
	
	/// <summary>
	/// The arguments follow the message's order: attribute name, modifier kind, amount, then
	/// duration in seconds.
	/// </summary>
	static void Modify(string attribute, Mod type, float change, float duration){
		Dispatcher.SendMessage("Player", "SetAttributeModifier", attribute, type, change, duration);
	}
	
	[Fact]
	public void Attributes_BonusShieldAndHarpoonsFromAPickupExpire(){
		GameObject player = PlayerTests.MakePlayer(Vector3.zero);
		GameObject star = Make("Star", new Vector3(3, 0, 0), typeof(SphereCollider), typeof(Collectable));
		star.layer = LayerMask.NameToLayer("Playfield");
		star.collider.isTrigger = true;
		star.GetComponent<Collectable>().collectionBonusEffects = new[] {
			new Collectable.CollectionBonusEffect("shieldState", Mod.Assign, 1f, 2f),
			new Collectable.CollectionBonusEffect("currentHarpoons", Mod.Add, 2f, 1f) };
		var harpoons = Listen("HarpoonInd", "NumberValueDidChange");
		Engine.Step();
		Assert.False(BlackBoard.Read<bool>("Player", "ShieldActive"));
		player.transform.position = star.transform.position;
		Engine.Step();
		Assert.True(BlackBoard.Read<bool>("Player", "ShieldActive"));
		// Harpoons read 5 while the Add of 2 lasts and 3 after its 1 s. The shield, assigned for 2
		// s, outlives it and ends in the following second.
		Assert.Equal(5, BlackBoard.Read<int>("Player", "HarpoonCount"));
		Assert.Equal(5, harpoons[harpoons.Count - 1][0].Read<int>());
		Engine.Run(1.05f);
		Assert.Equal(3, BlackBoard.Read<int>("Player", "HarpoonCount"));
		Assert.True(BlackBoard.Read<bool>("Player", "ShieldActive"));
		Engine.Run(1f);
		Assert.False(BlackBoard.Read<bool>("Player", "ShieldActive"));
	}
	
	// itemAttractionRange (base 6) under two modifiers applied in the order sent; the first lasts 1 s,
	// the second 2 s.
	[Theory]
	[InlineData(Mod.Add, 4f, Mod.Multiply, 2f, 20f, 12f)]
	[InlineData(Mod.Multiply, 2f, Mod.Add, 4f, 16f, 10f)]
	[InlineData(Mod.Substract, 2f, Mod.Divide, 2f, 2f, 3f)]
	[InlineData(Mod.Add, 4f, Mod.Assign, 1f, 1f, 1f)]
	public void Attributes_ModifiersApplyInOrderAndExpireOneByOne(Mod first, float a, Mod second, float b, float both, float afterFirst){
		// Modifiers apply in the order sent. In the first row (6 + 4) × 2 = 20, then 6 × 2 = 12
		// once the Add expires. In the third row (6 − 2) / 2 = 2, then 6 / 2 = 3. Assign overrides
		// whatever came before it.
		PlayerTests.MakePlayer(Vector3.zero);
		var gained = Listen("Player", "DidGainAttributeModifier");
		Engine.Step();
		Modify("itemAttractionRange", first, a, 1f);
		Modify("itemAttractionRange", second, b, 2f);
		Assert.Equal(both, BlackBoard.Read<float>("Player", "CollectableAttractionRange"));
		Engine.Run(1.05f);
		Assert.Equal(afterFirst, BlackBoard.Read<float>("Player", "CollectableAttractionRange"));
		Engine.Run(1f);
		Assert.Equal(6f, BlackBoard.Read<float>("Player", "CollectableAttractionRange"));
		// Expired slots are reused, so the next modifier takes slot 0 again.
		Modify("itemAttractionRange", first, a, 1f);
		// The fifth argument of each DidGainAttributeModifier message is the slot the modifier
		// took.
		Assert.Equal(new[] { 0, 1, 0 }, gained.ConvertAll(d => d[4].Read<int>()));
	}
	
	[Fact]
	public void Attributes_OnlyFloatMembersRegisterAndUnknownNamesChangeNothing(){
		var registered = Listen("Player", "RegisterAttribute");
		var changed = Listen("Player", "AttributeDidChange");
		PlayerStats stats = PlayerTests.MakePlayer(Vector3.zero).GetComponent<PlayerStats>();
		Engine.Step();
		var names = registered.ConvertAll(d => d[0].Read<string>());
		Assert.Contains("shieldState", names);
		Assert.Contains("currentScoreMultiplier", names);
		// The underscore-prefixed member and comboLength are expected to stay out of the
		// registered names.
		Assert.DoesNotContain("_currentHarpoons", names);
		Assert.DoesNotContain("comboLength", names);
		Modify("noSuchAttribute", Mod.Add, 1f, 1f);
		// An unknown attribute name changes nothing and sends no AttributeDidChange.
		Assert.Empty(changed);
		Modify("currentScoreMultiplier", Mod.Multiply, 3f, 5f);
		Dispatcher.SendMessage("Player", "DidGainScore", 100, Vector3.zero);
		// With the score multiplier tripled, a gain of 100 is expected to add 300 to the score.
		Assert.Equal(300, BlackBoard.Read<int>("Player", "Score"));
	}
}
