/*
 * Drives the GUI layout components through a scene with a 640x960 screen and checks where they put
 * things. It covers screen-edge anchors, screen-filling backgrounds and tiled menus, anchors that
 * follow another transform with clamping, anchoring to a hierarchy's root, world-offset followers
 * and local-position write-back. It also checks the camera and screen-visibility helpers. Each
 * test builds its objects with Make, advances frames with Engine.Step or Engine.Run, then reads
 * back transforms, material values or results. The last test checks that Object.Instantiate
 * carries level data over and points references to children at the copy.
 */
using UnityEngine;
using Xunit;

public class LayoutTests : SceneTest {
	
	// The GUI camera sees 10 units high and, on the 640x960 screen, 6.67 wide.
	static GameObject GuiCamera(){
		GameObject camera = Make("GUICamera", new Vector3(0, 0, -10), typeof(Camera));
		camera.camera.orthographicSize = 5;
		return camera;
	}
	
	/// <summary>
	/// Every anchor made here has its X axis switched on; a test that needs Y enables it itself.
	/// </summary>
	static GUIAnchor Anchored(string name, Transform parent = null){
		GameObject element = Make(name);
		element.transform.parent = parent;
		GUIAnchor anchor = element.AddComponent<GUIAnchor>();
		anchor.anchorX.enabled = true;
		return anchor;
	}
	
	/// <summary>
	/// Compares only x and y, each within 0.001, so z never counts; the actual vector is the
	/// failure message.
	/// </summary>
	static void Near(float x, float y, Vector3 actual){
		Assert.True(Mathf.Abs(x - actual.x) < 0.001f && Mathf.Abs(y - actual.y) < 0.001f, actual.ToString());
	}
	
	[Fact]
	public void Layout_ElementsHugScreenEdgesFollowTheCameraAndFitTheScreen(){
		GameObject camera = GuiCamera();
		GUIAnchor pause = Anchored("PauseButton");
		pause.isUpdatedOnEveryFrame = true;
		pause.anchorX.anchorViewport = GUIAnchor.Alignment.Right;
		// The right edge is at 3.3333, half of the 6.67-unit width; a -20 margin in screen space
		// is 20 of 960 pixels over 10 units, 0.2083 units, which leaves x at 3.125.
		pause.anchorX.margin = -20;
		pause.anchorX.marginSpace = GUIAnchor.Space.Screen;
		pause.anchorY.enabled = true;
		pause.anchorY.anchorViewport = GUIAnchor.Alignment.Top;
		// This margin is in viewport space: -0.1 of the 10-unit height takes the top edge at 5
		// down to 4.
		pause.anchorY.margin = -0.1f;
		pause.anchorY.marginSpace = GUIAnchor.Space.Viewport;
		Transform background = Make("Background", typeof(GUIFitScreen)).transform;
		Material tiles = new Material();
		Make("BottomMenu", typeof(GUIBottomMenu)).GetComponent<GUIBottomMenu>().material = tiles;
		Transform banner = Make("Banner", typeof(GUIScaleByAspectRatio)).transform;
		Engine.Step();
		// 20 px in from the right edge and a tenth of the screen down from the top.
		Near(3.125f, 4, pause.transform.position);
		// The background is scaled to the camera's full view, 6.6667 by 10 units.
		Near(6.6667f, 10, background.localScale);
		// 0.0052 is half a pixel, 0.5 x 10 / 960 units.
		Near(-0.0052f, 0.0052f, background.position);
		Near(17.7778f, 1, tiles.GetVector("_Tiling"));
		// The bottom menu's x scale matches the tiling set on its material, 17.7778.
		Near(17.7778f, 1, GameObject.Find("BottomMenu").transform.localScale);
		// 1.5 is the screen's 960 / 640 aspect ratio.
		Assert.Equal(new Vector3(1.5f, 1, 1), banner.localScale);
		
		// The anchor updates every frame, so moving the camera by (1, -2) moves it by the same
		// amount: (3.125, 4) becomes (4.125, 2).
		camera.transform.position = new Vector3(1, -2, -10);
		Engine.Step();
		Near(4.125f, 2, pause.transform.position);
	}
	
	[Fact]
	public void GUIAnchor_FollowsItsAnchorObjectClampedInItsOwnSpace(){
		GuiCamera();
		Transform badge = Make("Badge", new Vector3(1, 0, 0)).transform;
		GUIAnchor label = Anchored("Label");
		label.isUpdatedOnEveryFrame = true;
		label.anchorX.anchorTransform = badge;
		label.anchorX.margin = -1;
		label.anchorX.isClamped = true;
		label.anchorX.min = -10;
		label.anchorX.max = 2;
		// With the badge at x 1 and a margin of -1 the label is at 0; with the badge at 2.5 it is
		// at 1.5; with the badge at 5 the raw 4 is clamped to the max of 2.
		Engine.Step();
		Assert.Equal(0, label.transform.position.x, 3);
		badge.position = new Vector3(2.5f, 0, 0);
		Engine.Step();
		Assert.Equal(1.5f, label.transform.position.x, 3);
		badge.position = new Vector3(5, 0, 0);
		Engine.Step();
		Assert.Equal(2, label.transform.position.x, 3);
	}
	
	[Fact]
	public void GUIAnchor_AnchoredToRootCentresOnTheTopmostParentAndWithoutGUICameraStaysPut(){
		Transform root = Make("Panel", new Vector3(1, 0, 0)).transform;
		Transform row = Make("Row").transform;
		row.parent = root;
		GUIAnchor lost = Anchored("Lost");
		lost.transform.position = new Vector3(7, 7, 0);
		// With no GUI camera yet, the anchor leaves the object where it was.
		Engine.Step();
		Near(7, 7, lost.transform.position);
		
		GuiCamera();
		GUIAnchor button = Anchored("Button", row);
		// Row sits under Panel at x 1, so centring on the root puts the button at x 1, whatever
		// Row's own position.
		button.isAnchoredToRoot = true;
		button.anchorX.anchorViewport = GUIAnchor.Alignment.Middle;
		Engine.Step();
		Assert.Equal(1, button.transform.position.x, 3);
	}
	
	[Fact]
	public void ScreenPositionToWorldPosition_KeepsItsWorldOffsetToItsAnchorAndFollowsIt(){
		MainCamera().transform.position = new Vector3(3, 1, -10);
		Transform player = Make("Player", new Vector3(1, 0, 0)).transform;
		GameObject ad = Make("AdBanner", new Vector3(1, 2, 0));
		GUIScreenPositionToWorldPosition place = ad.AddComponent<GUIScreenPositionToWorldPosition>();
		place.anchor = player;
		place.isFollowingAnchor = true;
		// The ad starts 2 units above the player, and following keeps that (0, 2) offset, so a
		// player at (2, 0) puts it at (2, 2).
		Engine.Step();
		Near(1, 2, ad.transform.position);
		player.position = new Vector3(2, 0, 0);
		Engine.Step();
		Near(2, 2, ad.transform.position);
	}
	
	// A local anchor under a raised panel keeps the panel's offset on its free axis.
	[Fact]
	public void GUIAnchor_LocalPositionIsWrittenBackAsLocal(){
		GuiCamera();
		GUIAnchor label = Anchored("Label", Make("Panel", new Vector3(0, 2, 0)).transform);
		label.useLocalPosition = true;
		label.transform.localPosition = new Vector3(0, 1, 0);
		label.anchorX.anchorViewport = GUIAnchor.Alignment.Right;
		// The label's local y of 1 under the panel at y 2 stays world y 3, while x goes to the
		// right edge at 3.3333.
		Engine.Step();
		Near(3.3333f, 3, label.transform.position);
	}
	
	[Fact]
	public void WorldToScreenOrthographic_CentresXOnHalfTheWidth(){
		// At 96 pixels per unit (960 px over 10 units) around the centre (320, 480): x is 320 + 96
		// = 416 and y is 480 + 192 = 672.
		Near(416, 672, TransformUtils.WorldSpaceToScreenSpaceOrthographic(MainCamera(), new Vector3(1, 2, 0)));
	}
	
	[Theory]
	[InlineData(0, 0, 50, true)]
	[InlineData(3.2f, -4.9f, 0, true)]
	[InlineData(3.4f, 0, 0, false)]
	[InlineData(0, 5.1f, 0, false)]
	public void IsOnScreen_ChecksTheMainCamerasViewOnly(float x, float y, float z, bool seen){
		MainCamera();
		// The main camera sees x within about ±3.33 and y within ±5, so x 3.4 or y 5.1 falls
		// outside, while z 50 at the centre still counts as seen.
		Assert.Equal(seen, MiscUtils.IsOnScreen(new Vector3(x, y, z)));
	}
	
	[Fact]
	public void LevelData_SurvivesInstantiateWithReferencesIntoTheCopy(){
		GameObject level = Make("Level", typeof(LevelGeometry), typeof(AssetLink));
		GameObject block = Make("Block");
		block.transform.parent = level.transform;
		GameObject crate = Prefab("Crate");
		LevelGeometry geometry = level.GetComponent<LevelGeometry>();
		geometry.rows.Add(new LevelGeometry.Row());
		geometry.rows[0].entries.Add(new LevelGeometry.Entry { value = 7, type = LevelGeometry.Entry.Type.cross, gameObject = block });
		AssetLink link = level.GetComponent<AssetLink>();
		link.linkedPrefabs = new[] { crate };
		link.instantiatedObjects = new[] { block };
		// The copy's entry and its AssetLink must point at the copied Block child, while the
		// prefab reference stays on the original Crate.
		GameObject copy = (GameObject)Object.Instantiate(level);
		GameObject copiedBlock = copy.transform.Find("Block").gameObject;
		LevelGeometry.Entry entry = copy.GetComponent<LevelGeometry>().rows[0].entries[0];
		Assert.True(entry.value == 7 && entry.type == LevelGeometry.Entry.Type.cross && entry.gameObject == copiedBlock);
		Assert.True(copy.GetComponent<AssetLink>().linkedPrefabs[0] == crate && copy.GetComponent<AssetLink>().instantiatedObjects[0] == copiedBlock);
		// Changing the copy's entry leaves the original at 7, so the entry was copied and not
		// shared.
		entry.value = 8;
		Assert.Equal(7, geometry.rows[0].entries[0].value);
	}
}
