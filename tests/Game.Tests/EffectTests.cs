/*
 * Scene tests for the visual effects: rope hits that spawn a burst chosen by the target's
 * material, the particle renderer's named draw requests, message-driven prefab bindings, and the
 * camera fade of the transition object. Each test builds its objects with the shared helpers and
 * steps the engine once so their start-up code has run. It then sends messages through the
 * dispatcher and checks spawned copies, their positions and the fade's alpha over simulated time.
 * Spawned copies are told apart from their prefabs by the "(Clone)" suffix Unity gives
 * instantiated objects.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using Binding = PrefabInstantiateController.PrefabBinding;

public class EffectTests : SceneTest {
	
	// Any live or inactive object of that name.
	static GameObject Named(string name){
		// Uses Resources.FindObjectsOfTypeAll because GameObject.Find only returns active objects,
		// and the feather copy is checked while inactive; the cast yields null when no name
		// matches.
		return (GameObject)Resources.FindObjectsOfTypeAll(typeof(GameObject)).FirstOrDefault(o => o.name == name);
	}
	
	// The rope particle renderer with a particle prefab per material and the feather.
	static void RopeParticles(){
		// Each prefab is named after the material or particle it stands for, so the clone names
		// the tests look for ("Wood(Clone)", "Dusty(Clone)" and so on) follow from these names.
		RopeParticleRenderer particles = Make("RopeParticles", typeof(RopeParticleRenderer)).GetComponent<RopeParticleRenderer>();
		particles.concrete = Prefab("Concrete", typeof(ParticleEmitter));
		particles.concreteBreak = Prefab("ConcreteBreak", typeof(ParticleEmitter));
		particles.dust = Prefab("Dusty", typeof(ParticleEmitter));
		particles.woodBreak = Prefab("WoodBreak", typeof(ParticleEmitter));
		particles.wood = Prefab("Wood", typeof(ParticleEmitter));
		particles.feather = Prefab("Feather", typeof(MeshRenderer));
	}
	
	static GameObject Target(PlayfieldObject.MaterialType material){
		// The crate sits at (3, 4, 0) so the burst's position can be compared with it, and its
		// name is the target the RopeThrownTo messages pass.
		GameObject crate = Make("Crate", new Vector3(3, 4, 0), typeof(SphereCollider), typeof(PlayfieldObject));
		crate.GetComponent<PlayfieldObject>().materialType = material;
		return crate;
	}
	
	static string[] Bursts(){
		// The "(Clone)" filter skips the prefabs themselves, so an empty result means no burst was
		// spawned.
		return Resources.FindObjectsOfTypeAll(typeof(ParticleEmitter)).Select(e => e.name).Where(n => n.EndsWith("(Clone)")).ToArray();
	}
	
	static Material Fade(){
		// Only the alpha of this material is read; the fade object must already exist, as Find
		// returns null otherwise.
		return GameObject.Find("iTween Camera Fade").renderer.material;
	}
	
	[Fact]
	public void Effects_RopeHitBurstsTheTargetsMaterialFeatherFollowsTheBonusAndLevelEndDims(){
		RopeParticles();
		Make("Transition", typeof(Transition));
		Target(PlayfieldObject.MaterialType.Wood);
		// Listening starts before the first step so the finish that follows the level-end dim is
		// recorded.
		var finished = Listen("Transition", "TransitionDidFinish");
		Engine.Step();
		Dispatcher.SendMessage("Rope", "RopeThrownTo", "Player", "Crate");
		Assert.Equal(new Vector3(3, 4, 0), GameObject.Find("Wood(Clone)").transform.position);
		
		GameObject feather = Named("Feather(Clone)");
		// The feather copy exists from start-up but stays hidden until the bonus activates it at
		// the message's position.
		Assert.False(feather.active);
		Dispatcher.SendMessage("Player", "FeatherBonusDidActivate", new Vector3(1, 2, 0));
		Assert.True(feather.active && feather.transform.position == new Vector3(1, 2, 0));
		Dispatcher.SendMessage("Player", "FeatherBonusDidDeactivate");
		// After deactivation the feather lingers about one second: still active at 0.95 s, gone by
		// 1.05 s.
		Engine.Run(0.95f);
		Assert.True(feather.active);
		Engine.Run(0.1f);
		Assert.False(feather.active);
		
		Dispatcher.SendMessage("Game", "LevelCleared");
		// At 0.8 s the dim is part way (alpha between 0.1 and 0.35) and unfinished; by 1.6 s it
		// rests at 0.425 and TransitionDidFinish has come exactly once.
		Engine.Run(0.8f);
		Assert.InRange(Fade().color.a, 0.1f, 0.35f);
		Assert.Empty(finished);
		Engine.Run(0.8f);
		Assert.Equal(0.425f, Fade().color.a, 3);
		Assert.Single(finished);
	}
	
	[Theory]
	[InlineData(PlayfieldObject.MaterialType.Concrete, "Concrete")]
	[InlineData(PlayfieldObject.MaterialType.ConcreteBreak, "ConcreteBreak")]
	[InlineData(PlayfieldObject.MaterialType.Dusty, "Dusty")]
	[InlineData(PlayfieldObject.MaterialType.WoodBreak, "WoodBreak")]
	[InlineData(PlayfieldObject.MaterialType.None, null)]
	public void RopeParticles_TargetMaterialPicksTheBurst(PlayfieldObject.MaterialType material, string burst){
		RopeParticles();
		Target(material);
		Engine.Step();
		Dispatcher.SendMessage("Rope", "RopeThrownTo", "Player", "Crate");
		// Each listed material yields exactly one clone named after its prefab; None yields an
		// empty array, so no burst at all.
		Assert.Equal(burst == null ? new string[0] : new[] { burst + "(Clone)" }, Bursts());
	}
	
	[Theory]
	[InlineData("Spark", "WoodBreak(Clone)")]
	[InlineData("Dust", "Dusty(Clone)")]
	[InlineData("Explosion", null)]
	public void RopeParticles_DrawParticleNamesPickTheirPrefab(string particle, string made){
		RopeParticles();
		Engine.Step();
		// Spark maps to the WoodBreak prefab and Dust to Dusty, while an unknown name such as
		// Explosion spawns nothing; the spawned copy is placed at the message's (5, 6, 0).
		Dispatcher.SendMessage("ParticleRenderer", "DrawParticle", new Vector3(5, 6, 0), particle);
		Assert.Equal(made == null ? new string[0] : new[] { made }, Bursts());
		// The null check short-circuits, so Find is only called when a copy is expected.
		Assert.True(made == null || GameObject.Find(made).transform.position == new Vector3(5, 6, 0));
	}
	
	[Fact]
	public void PrefabBindings_MessagesPlaceCopiesShowObjectsAndRemoveThem(){
		GameObject feathers = Prefab("Feathers", typeof(ParticleEmitter));
		GameObject marker = Make("MissMarker");
		marker.active = false;
		GameObject sign = Make("TutorialSign");
		PrefabInstantiateController controller = Make("Prefabs", typeof(PrefabInstantiateController)).GetComponent<PrefabInstantiateController>();
		// Instantiate with Domain places a new copy at the domain object's position, the balloon
		// at (2, 3, 0).
		controller.bindings.Add(new Binding("Balloon", "Died", "Feathers") { prefab = feathers, action = Binding.Action.Instantiate, positionDataType = Binding.PositionDataType.Domain });
		// Activate with MessageVector2 shows the existing inactive marker and moves it to the
		// message's first Vector2, (-1, 2), giving (-1, 2, 0).
		controller.bindings.Add(new Binding("Rope", "RopeDidMiss", "MissMarker") { prefab = marker, action = Binding.Action.Activate, positionDataType = Binding.PositionDataType.MessageVector2 });
		// LevelCleared is sent twice below, so this Destroy binding also receives a message after
		// its object is gone; the test only passes if that second send raises nothing.
		controller.bindings.Add(new Binding("Game", "LevelCleared", "TutorialSign") { prefab = sign, action = Binding.Action.Destroy });
		Make("Balloon", new Vector3(2, 3, 0), typeof(PlayfieldObject));
		Engine.Step();
		Dispatcher.SendMessage("Balloon", "Died");
		Dispatcher.SendMessage("Rope", "RopeDidMiss", new Vector2(-1, 2), Vector2.up);
		Dispatcher.SendMessage("Game", "LevelCleared");
		Dispatcher.SendMessage("Game", "LevelCleared");
		// Unity carries out Destroy at the end of the frame, so a step is needed before the sign
		// counts as gone.
		Engine.Step();
		Assert.Equal(new Vector3(2, 3, 0), GameObject.Find("Feathers(Clone)").transform.position);
		Assert.True(marker.active && marker.transform.position == new Vector3(-1, 2, 0));
		// Unity's bool conversion of an Object is false once it is destroyed, which is what this
		// checks.
		Assert.False(sign);
	}
	
	[Fact]
	public void Transition_EnemyHitDarkensAfterADelayAndPauseDimsInRealTime(){
		Make("Transition", typeof(Transition));
		Engine.Step();
		// The darkening waits: alpha is still 0 after 2.5 s and has reached 0.5 by 2.8 s, with the
		// fade object moved to the "Fade" layer.
		Dispatcher.SendMessage("Player", "HitEnemy");
		Engine.Run(2.5f);
		Assert.Equal(0f, Fade().color.a);
		Engine.Run(0.3f);
		Assert.Equal(0.5f, Fade().color.a, 3);
		Assert.Equal(LayerMask.NameToLayer("Fade"), GameObject.Find("iTween Camera Fade").layer);
		
		// With time scaled to one half, the pause dim still reaches 0.425 within 0.35 s, which the
		// test name puts down to real time; the fade object then returns to layer 0.
		Time.timeScale = 0.5f;
		Dispatcher.SendMessage("Game", "Pause");
		Engine.Run(0.25f);
		Assert.True(Fade().color.a > 0.425f);
		Engine.Run(0.1f);
		Assert.Equal(0.425f, Fade().color.a, 3);
		Assert.Equal(0, GameObject.Find("iTween Camera Fade").layer);
	}
}
