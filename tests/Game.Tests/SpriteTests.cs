/*
 * Checks animation components that work on materials, meshes and transforms: Britney's
 * expressions, the starting box, x-sheet frames, UV scrollers, the score floater, the goal flair,
 * real-time animation and particle atlas colours. Cell gives a quad on the top-left cell of a 4 by
 * 4 sheet, with u from 0 to 0.25 and v from 0.75 to 1. Frame reads a material's _UVOffset, and
 * Near compares within 0.001.
 */
using UnityEngine;
using Xunit;

public class SpriteTests : SceneTest {
	
	// A quad showing the top-left cell of a 4x4 sprite sheet.
	static Mesh Cell(){
		return new Mesh { uv = new[] { new Vector2(0, 1), new Vector2(0.25f, 1), new Vector2(0, 0.75f), new Vector2(0.25f, 0.75f) } };
	}
	
	static void Near(float x, float y, Vector2 actual){
		Assert.True((new Vector2(x, y) - actual).magnitude < 0.001f, actual.ToString());
	}
	
	static Vector2 Frame(Material material){
		return material.GetVector("_UVOffset");
	}
	
	static Transform Part(string name, Transform parent){
		GameObject part = Make(name, typeof(SkinnedMeshRenderer));
		part.transform.parent = parent;
		SkinnedMeshRenderer renderer = part.GetComponent<SkinnedMeshRenderer>();
		// Each part gets its own mesh and material, so the offsets checked belong to that part
		// alone.
		renderer.sharedMesh = Cell();
		renderer.sharedMaterial = new Material();
		return part.transform;
	}
	
	[Fact]
	public void Sprites_BritneyLooksUpThenAtDangerScaredAndExcitedOnCollect(){
		Transform root = Make("PlayerRoot").transform;
		GameObject britney = Make("Britney");
		britney.transform.parent = root;
		BritneyExpressions face = britney.AddComponent<BritneyExpressions>();
		face.pupilsTransform = Part("Pupils", britney.transform);
		face.snoutTransform = Part("Snout", britney.transform);
		face.excitedTime = 1;
		Material pupils = face.pupilsTransform.renderer.sharedMaterial, snout = face.snoutTransform.renderer.sharedMaterial;
		// The player sits beside Britney under one root. The lethal bee is 2 to its right.
		Make("Player", Vector3.zero, typeof(PlayfieldObject)).transform.parent = root;
		GameObject bee = Make("Bee", new Vector3(2, 0, 0), typeof(PlayfieldObject));
		bee.GetComponent<PlayfieldObject>().isLethal = true;
		// Past the first blink (within 2 s); the next comes 6 s or more later.
		Engine.Run(2.5f);
		// Before any throw, the pupils' offset is (1.75, 0) and the snout's is 0.
		Near(1.75f, 0, Frame(pupils));
		Near(0, 0, Frame(snout));
		
		// Within 0.6 s of the first throw, the snout moves to 0.75 and the pupils to (1.25, -0.5).
		// A collect then changes them to 0.5 and (1.25, -0.25) in one step.
		Dispatcher.SendMessage("Player", "DidThrowInitialRope");
		Engine.Run(0.6f);
		Near(0.75f, 0, Frame(snout));
		Near(1.25f, -0.5f, Frame(pupils));
		
		Dispatcher.SendMessage("Player", "DidCollect");
		Engine.Step();
		Near(0.5f, 0, Frame(snout));
		Near(1.25f, -0.25f, Frame(pupils));
		
		// With the bee far away and more than excitedTime (1 s) past, the snout returns to 0 and
		// the pupils to (0.75, 0).
		bee.transform.position = new Vector3(0, -10, 0);
		Engine.Run(1.1f);
		Near(0, 0, Frame(snout));
		Near(0.75f, 0, Frame(pupils));
	}
	
	[Fact]
	public void StartingBox_ChapterPicksBoxAndBlockAndTheFirstThrowOpensIt(){
		// Chapter 2 selects index 1 of the blocks, the box positions and the materials.
		BlackBoard.Write("Game", "Chapter", 2);
		GameObject closed = Make("BoxClosed", typeof(Animation), typeof(SkinnedMeshRenderer));
		closed.animation.AddClip(new AnimationClip { name = "idle", length = 1.2f, wrapMode = WrapMode.Loop }, "idle");
		GameObject open = Make("BoxOpen", typeof(Animation), typeof(SkinnedMeshRenderer));
		open.animation.AddClip(new AnimationClip { name = "open", length = 1 }, "open");
		GameObject[] blocks = new GameObject[2];
		for (int i = 0; i < 2; i++){
			blocks[i] = Make("Block" + i, typeof(Animation));
			blocks[i].animation.AddClip(new AnimationClip { name = "break", length = 1 }, "break");
			blocks[i].active = false;
		}
		GameObject britney = Make("Britney");
		britney.active = false;
		GroundAnimator ground = Make("Ground", typeof(GroundAnimator)).GetComponent<GroundAnimator>();
		ground.groundFallAnimation = blocks[0].animation;
		ground.britney = britney;
		ground.boxClosed = closed;
		ground.boxOpen = open;
		ground.startingBlocks = blocks;
		ground.boxPositions = new[] { Make("Spot0", new Vector3(-5, 0, 0)), Make("Spot1", new Vector3(5, -1, 0)) };
		ground.boxMaterials = new[] { new Material(), new Material() };
		ground.boxClosedRenderer = closed.GetComponent<SkinnedMeshRenderer>();
		ground.boxOpenRenderer = open.GetComponent<SkinnedMeshRenderer>();
		ground.openParticles = Make("Confetti", typeof(ParticleEmitter)).GetComponent<ParticleEmitter>();
		ground.openParticles.emit = false;
		var boxCue = Listen("Player", "BoxAnimationStart");
		var exit = Listen("Player", "DidExitStartingBox");
		Engine.Run(2);
		Assert.True(blocks[1].active && !blocks[0].active && !open.active);
		Assert.Equal(new Vector3(5, -1, 0), closed.transform.position);
		Assert.Same(ground.boxMaterials[1], ground.boxClosedRenderer.sharedMaterial);
		// Once a loop of the closed box's idle, 0.5 s in.
		Assert.Equal(2, boxCue.Count);
		
		// The first throw swaps the closed box for the open one, parented to the chosen block,
		// starts the block's break clip and emits confetti. DidExitStartingBox follows between 0.3
		// and 0.5 s later.
		Dispatcher.SendMessage("Player", "DidThrowInitialRope");
		Assert.True(open.active && !closed.active && britney.active && open.transform.parent == blocks[1].transform);
		Assert.True(blocks[1].animation.IsPlaying("break") && ground.openParticles.particleCount > 0);
		Engine.Run(0.3f);
		Assert.Empty(exit);
		Engine.Run(0.2f);
		Assert.Single(exit);
	}
	
	[Fact]
	public void XSheet_PlaysItsRowsOnThePartsAndHoldsTheKeyframedClip(){
		GameObject pig = Make("Pig", typeof(Animation));
		pig.animation.AddClip(new AnimationClip { name = "xsheet", length = 1, frameRate = 30 }, "xsheet");
		GameObject body = Make("Body", typeof(MeshFilter));
		body.transform.parent = pig.transform;
		Mesh mesh = body.GetComponent<MeshFilter>().sharedMesh = Cell();
		XSheetAnimation sheet = pig.AddComponent<XSheetAnimation>();
		sheet.partNames = new[] { "Body" };
		XSheetAnimationFrame[] rows = { new XSheetAnimationFrame("f0 0 1"), new XSheetAnimationFrame("f1\t4-6  5"), new XSheetAnimationFrame("f2-3 8 x") };
		sheet.xSheetAnimations = new[] { new XSheetAnimationClip("run", 30, WrapMode.Once, rows) };
		AnimationState state = pig.animation["xsheet"];
		Engine.Step();
		// Half a row per frame at 30 rows a second.
		sheet.Play("run");
		// After one step, the first vertex moves one column right, to u 0.25. After the next it is
		// also one row down, and the clip time is 4/30.
		Engine.Step();
		Near(0.25f, 1, mesh.uv[0]);
		Engine.Step();
		Near(0.25f, 0.75f, mesh.uv[0]);
		Assert.Equal(4 / 30f, state.time, 4);
		// Two steps later the cell holds and the time is 8/30 with speed 0 while the sheet still
		// counts as playing. Two more steps and the WrapMode.Once clip has stopped.
		Engine.Step(2);
		Near(0.25f, 0.75f, mesh.uv[0]);
		Assert.Equal(8 / 30f, state.time, 4);
		Assert.True(sheet.isPlaying && state.speed == 0);
		Engine.Step(2);
		Assert.False(sheet.isPlaying);
		// A part's row is chosen apart from its column.
		sheet.parts[0].SetVerticalIndex(2);
		// Row 2 puts the cell's top edge at v 0.5 and keeps column 1.
		Near(0.25f, 0.5f, mesh.uv[0]);
		
		// A ping-pong clip stopped while running back, then one that holds its last row.
		sheet.xSheetAnimations = new[] { new XSheetAnimationClip("swing", 30, WrapMode.PingPong, rows), new XSheetAnimationClip("hold", 30, WrapMode.ClampForever, rows) };
		sheet.Play("swing");
		Engine.Step(8);
		sheet.Play("hold");
		// After the ping-pong clip is cut off, the ClampForever clip keeps playing and holds the
		// clip time at 8/30.
		Engine.Step(10);
		Assert.True(sheet.isPlaying);
		Assert.Equal(8 / 30f, state.time, 4);
	}
	
	[Fact]
	public void UVScrollers_ShiftTheirTexturesBySpeedPerSecond(){
		Mesh mesh = Cell();
		Make("Water", typeof(MeshFilter)).GetComponent<MeshFilter>().sharedMesh = mesh;
		GameObject.Find("Water").AddComponent<UVAnimator>();
		UVOffsetAnimator clouds = Make("Clouds", typeof(UVOffsetAnimator)).GetComponent<UVOffsetAnimator>();
		clouds.material = new Material();
		clouds.speed = new Vector2(0.5f, 0);
		ScrollUV sky = Make("Sky", typeof(ScrollUV)).GetComponent<ScrollUV>();
		sky.material = new Material();
		sky.offset = new Vector2(0, 2);
		// One second moves the water mesh's first vertex from u 0 to 1 and the clouds' offset by
		// its speed to (0.5, 0). The sky's texture offset reads (0, 2).
		Engine.Run(1);
		Near(1, 1, mesh.uv[0]);
		Near(0.5f, 0, Frame(clouds.material));
		Near(0, 2, sky.material.GetTextureOffset("_MainTex"));
	}
	
	[Fact]
	public void ScoreFloater_RisesFadesAndGoesAway(){
		GameObject floater = Make("Floater", typeof(MeshRenderer));
		floater.renderer.sharedMaterial = new Material();
		// Starting from colour (1, 0.5, 0, 1), after one second the alpha is down to 0.5, green
		// stays 0.5 and the floater has risen to y 1.5.
		floater.AddComponent<ScoreGainIndication>().initialColor = new Color(1, 0.5f, 0, 1);
		Engine.Run(1);
		Assert.Equal(0.5f, floater.renderer.material.color.a, 2);
		Assert.Equal(0.5f, floater.renderer.material.color.g, 2);
		Assert.Equal(1.5f, floater.transform.position.y, 2);
		Engine.Run(1.1f);
		// A destroyed object converts to false, so the floater is gone within 2.1 s.
		Assert.False(floater);
	}
	
	[Fact]
	public void Flair_DropsTwelveUnitsWhenThePlayerReachesTheGoal(){
		GameObject flair = Make("Flair", new Vector3(0, 20, 0), typeof(FlairAnimator));
		var started = Listen("Game", "FlairAnimationStarted");
		var focus = Listen("CameraControl", "FocusAndZoomIn");
		Engine.Step();
		Dispatcher.SendMessage("Game", "PlayerEnteredGoalZone");
		// The flair starts at y 20 and ends at 8, a drop of 12, with one start message and one
		// focus request.
		Engine.Run(2.1f);
		Assert.True(started.Count == 1 && focus.Count == 1);
		Assert.Equal(8f, flair.transform.position.y, 3);
	}
	
	[Fact]
	public void RepairAnimationSpeed_PlaysInRealTimeWhateverTheTimeScale(){
		// At half time scale the clip still reaches 0.5 s after Run(0.5).
		Time.timeScale = 0.5f;
		GameObject logo = Make("Logo", typeof(Animation));
		logo.animation.AddClip(new AnimationClip { name = "wave", length = 1 }, "wave");
		logo.AddComponent<RepairAnimationSpeed>();
		Engine.Run(0.5f);
		Assert.Equal(0.5f, logo.animation["wave"].time, 3);
	}
	
	[Fact]
	public void ParticleUVToColor_WritesEachParticlesAtlasCellIntoItsColour(){
		GameObject sparks = Make("Sparks", typeof(ParticleEmitter), typeof(ParticleRenderer));
		// A texture scale of (0.25, 0.5) makes a 4 by 2 atlas.
		sparks.renderer.sharedMaterial = new Material { mainTextureScale = new Vector2(0.25f, 0.5f) };
		sparks.AddComponent<ParticleUVToColor>();
		ParticleEmitter emitter = sparks.GetComponent<ParticleEmitter>();
		emitter.emit = false;
		emitter.Emit(6);
		Engine.Step();
		Particle[] particles = emitter.particles;
		for (int i = 0; i < 6; i++){
			// Particle i gets column i % 4 and row i / 4 as red and green; particle 5, for
			// example, gets (0.25, 0.5).
			Assert.Equal(new Vector2(i % 4 * 0.25f, i / 4 * 0.5f), new Vector2(particles[i].color.r, particles[i].color.g));
		}
		// Blue holds the real time since startup, and alpha is 1.
		Assert.Equal(Time.realtimeSinceStartup, particles[5].color.b);
		Assert.Equal(1f, particles[5].color.a);
	}
}
