/*
 * Puts the level's tracking camera through its camera types, limits, scroll locks, pans and zooms,
 * and also checks the parallax background. It does so by moving a Player object and sending
 * CameraControl, Player, Input and Game messages. Follow wires the main camera to its own tracking
 * component and places the player. At checks the camera's distance from a board point at depth
 * -10. Most tests step once so components start, then send limits and the initial rope throw;
 * before that throw the camera stays at the origin.
 */
using UnityEngine;
using Xunit;
using Type = TrackingCamera.LevelCameraType;

public class CameraTests : SceneTest {
	
	/// <summary>The main camera as the level scene holds it, and the player's board position.</summary>
	static TrackingCamera Follow(Type type, float playerX, float playerY){
		Camera camera = MainCamera(typeof(TrackingCamera));
		TrackingCamera tracking = camera.GetComponent<TrackingCamera>();
		// The tracking component drives the camera it sits on, which is set here as its focus
		// camera.
		tracking.focusCamera = camera;
		tracking.cameraType = type;
		Make("Player", new Vector3(playerX, playerY, 0), typeof(PlayfieldObject));
		return tracking;
	}
	
	static void At(float x, float y, TrackingCamera camera){
		Vector3 at = camera.transform.position;
		// Only the distance is checked, within 0.05, and the failure message shows where the
		// camera actually is.
		Assert.True((new Vector3(x, y, -10) - at).magnitude < 0.05f, "camera at " + at);
	}
	
	[Fact]
	public void Cameras_TrackingCameraFollowsThePlayerWithinLimitsOnceTheRopeIsThrown(){
		TrackingCamera camera = Follow(Type.Normal, 4, 30);
		Engine.Run(1f);
		At(0, 0, camera);
		// With limits -10..25 and -2..2, the camera tracking the player at (4, 30) stops at x 2.
		// Until SetMaxHeight is sent, it also stops at y 20.
		Dispatcher.SendMessage("CameraControl", "SetLimit", -10f, 25f, -2f, 2f);
		Dispatcher.SendMessage("Player", "DidThrowInitialRope");
		Engine.Run(8f);
		At(2, 20, camera);
		Assert.Equal(camera.transform.position, BlackBoard.Read<Vector3>("Camera", "Position"));
		BlackBoard.Write("Game", "LevelPositionOffset", 30);
		// With LevelPositionOffset written as 30, SetMaxHeight lets the camera rise to the 25
		// limit.
		Dispatcher.SendMessage("LevelGenerator", "SetMaxHeight");
		Engine.Run(8f);
		At(2, 25, camera);
		// After PlayerDidDie the camera stays put, even though the player jumps back to the
		// origin.
		Dispatcher.SendMessage("Player", "PlayerDidDie");
		GameObject.Find("Player").transform.position = Vector3.zero;
		Engine.Run(1f);
		At(2, 25, camera);
	}
	
	[Theory]
	[InlineData(false, true, true, true, 3, 3, 3, 0)]
	[InlineData(true, false, true, true, -3, -3, -3, 0)]
	[InlineData(true, true, false, true, -3, 3, 0, 3)]
	[InlineData(true, true, true, false, 3, -3, 0, -3)]
	public void TrackingCamera_ScrollLocksHoldTheirDirection(bool up, bool down, bool left, bool right, float px, float py, float x, float y){
		TrackingCamera camera = Follow(Type.Normal, px, py);
		Engine.Step();
		Dispatcher.SendMessage("CameraControl", "SetLimit", -10f, 15f, -10f, 10f);
		Dispatcher.SendMessage("CameraControl", "SetScrollLock", up, down, left, right);
		Dispatcher.SendMessage("Player", "DidThrowInitialRope");
		Engine.Run(8f);
		At(x, y, camera);
	}
	
	[Theory]
	[InlineData(Type.AutoScroll, 0, 3)]
	[InlineData(Type.AutoScrollAndTrackHorizontal, 2, 3)]
	[InlineData(Type.AutoScrollAndTrack, 2, 9)]
	[InlineData(Type.Static, 0, 0)]
	public void TrackingCamera_AutoScrollsAfterTheFirstThrowUntilCleared(Type type, float x, float y){
		// AutoScroll ends at y 3, which fits 3 s of the unit up vector between the throw and
		// LevelCleared. The tracking types also take the player's x of 2, and Static never moves.
		TrackingCamera camera = Follow(type, 2, 10);
		Engine.Step();
		Dispatcher.SendMessage("CameraControl", "SetLimit", 0f, 11f, -10f, 10f);
		Dispatcher.SendMessage("CameraControl", "SetScrollVector", Vector3.up);
		Engine.Run(1f);
		At(0, 0, camera);
		Dispatcher.SendMessage("Player", "DidThrowInitialRope");
		Engine.Run(3f);
		Dispatcher.SendMessage("Game", "LevelCleared");
		Engine.Run(8f);
		At(x, y, camera);
	}
	
	[Fact]
	public void TrackingCamera_ScrollUpNeverGoesBackDown(){
		TrackingCamera camera = Follow(Type.ScrollUp, 0, 5);
		Engine.Step();
		Dispatcher.SendMessage("CameraControl", "SetLimit", -10f, 15f, -10f, 10f);
		Dispatcher.SendMessage("Player", "DidThrowInitialRope");
		Engine.Run(8f);
		At(0, 5, camera);
		// Dropping the player to y -5 leaves a ScrollUp camera at the 5 it had reached.
		GameObject.Find("Player").transform.position = new Vector3(0, -5, 0);
		Engine.Run(3f);
		At(0, 5, camera);
	}
	
	[Theory]
	[InlineData(5, 6, 5, 6)]
	[InlineData(9000, 9000, 1, 1)]
	public void TrackingCamera_FollowsTheRopedPlatformWhenItIsThere(float platformX, float platformY, float x, float y){
		TrackingCamera camera = Follow(Type.Normal, 1, 1);
		camera.trackConnectedPlatform = true;
		Make("Ledge", new Vector3(platformX, platformY, 0), typeof(PlayfieldObject));
		BlackBoard.Write("Player", "IsRopeConnected", true);
		BlackBoard.Write("Player", "RopeConnectionTarget", "Ledge");
		Engine.Step();
		Dispatcher.SendMessage("CameraControl", "SetLimit", -10f, 15f, -10f, 10f);
		Dispatcher.SendMessage("Player", "DidThrowInitialRope");
		Engine.Run(8f);
		At(x, y, camera);
	}
	
	[Fact]
	public void TrackingCamera_PanOffsetsTheViewPastLimitsAndAShortTapRecentres(){
		TrackingCamera camera = Follow(Type.Normal, 3, 3);
		Engine.Step();
		Dispatcher.SendMessage("Player", "DidThrowInitialRope");
		// A pan drag shifts the view to (5.5, -4), away from where the player at (3, 3) would put
		// it. A 0.5 s finish keeps the offset, and a 0.1 s tap recentres the view.
		Dispatcher.SendMessage("Input", "Pan", Vector2.zero, Vector2.zero, Vector2.zero, new Vector2(640, -960), 0.5f);
		Engine.Run(8f);
		At(5.5f, -4, camera);
		Dispatcher.SendMessage("Input", "PanDidFinish", Vector2.zero, 0.5f);
		Engine.Run(1f);
		At(5.5f, -4, camera);
		Dispatcher.SendMessage("Input", "PanDidFinish", Vector2.zero, 0.1f);
		Engine.Run(8f);
		At(0, 0, camera);
	}
	
	[Fact]
	public void TrackingCamera_FocusZoomsInAndLiftsTheCeiling(){
		TrackingCamera camera = Follow(Type.Normal, 0, 10);
		// A one-second zoom with an offset 2 up puts the camera at y 12, above the player at 10,
		// with the size eased to 8.5. Halfway through, the size must still lie between 8.51 and
		// 11.4.
		camera.completeZoomTime = 1;
		camera.completeZoomOffset = new Vector3(0, 2, 0);
		Engine.Step();
		Dispatcher.SendMessage("Player", "DidThrowInitialRope");
		Dispatcher.SendMessage("CameraControl", "SetScrollLock", false, false, false, false);
		Dispatcher.SendMessage("CameraControl", "FocusAndZoomIn");
		Engine.Run(0.5f);
		Assert.InRange(camera.focusCamera.orthographicSize, 8.51f, 11.4f);
		Engine.Run(8f);
		Assert.Equal(8.5f, camera.focusCamera.orthographicSize, 3);
		At(0, 12, camera);
	}
	
	[Theory]
	[InlineData(640, 5)]
	[InlineData(540, 5.926f)]
	public void TrackingCamera_NarrowScreensWidenTheView(int width, float size){
		// The expected size scales by 640 over the width: 640 gives 5, and 540 gives 5 × 640 / 540
		// ≈ 5.926.
		Screen.width = width;
		TrackingCamera camera = Follow(Type.Static, 0, 0);
		Engine.Step();
		Assert.Equal(size, camera.focusCamera.orthographicSize, 3);
	}
	
	[Theory]
	[InlineData(0, 0)]
	[InlineData(2, 1)]
	[InlineData(9, 1)]
	public void ParallaxBackground_PicksTheChapterSkyAndScrollsItsTexture(int chapter, int index){
		BlackBoard.Write("Game", "Chapter", chapter);
		GameObject background = Make("Background", new Vector3(250, -50, 0), typeof(ParallaxBackground));
		Camera camera = Make("BackgroundCamera", typeof(Camera)).camera;
		MeshRenderer plane = Make("Plane", typeof(MeshRenderer)).GetComponent<MeshRenderer>();
		plane.material = new Material();
		Texture[] skies = { new Texture(), new Texture() };
		ParallaxBackground parallax = background.GetComponent<ParallaxBackground>();
		parallax.renderer = plane;
		parallax.backgroundCamera = camera;
		parallax.worldTextures = skies;
		parallax.backgroundCameraSizes = new float[] { 6, 7 };
		Engine.Step();
		Assert.Same(skies[index], plane.material.mainTexture);
		Assert.Equal(6f + index, camera.orthographicSize);
		Assert.Equal(0.677f, plane.transform.localScale.x, 3);
		Assert.Equal(1.01f, plane.transform.localScale.z, 3);
		Assert.Equal(2 / 3f, plane.material.mainTextureScale.x, 3);
		Assert.Equal(new Vector4(0.5f, -0.1f, 0, 0), plane.material.GetVector("_UVOffset1"));
	}
}
