/*
 * Checks line drawing for path tracks and ropes: how many line objects exist by name, and the rope
 * normal published on the Hero board. RopeScene sets up the rope renderer, a maximum rope length
 * of 8 and the two playfield ends. Messages sent through the Dispatcher throw and release the
 * rope.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class LineTests : SceneTest {
	
	static int Count(string name){
		// FindObjectsOfTypeAll also returns inactive objects, so hidden lines are counted as well.
		return Resources.FindObjectsOfTypeAll(typeof(GameObject)).Count(o => o.name == name);
	}
	
	static void Near(float x, float y, Vector3 actual){
		Assert.True((new Vector3(x, y, 0) - actual).magnitude < 0.001f, actual.ToString());
	}
	
	// The rope renderer and a rope's two ends as playfield objects, with the length Rope publishes.
	static GameObject RopeScene(Vector3 hook){
		Make("RopeRenderer", typeof(RopeRenderer));
		BlackBoard.Write("Hero", "RopeMaxDistance", 8f);
		Make("Hook", hook, typeof(PlayfieldObject));
		return Make("Hero", Vector3.zero, typeof(PlayfieldObject));
	}
	
	[Fact]
	public void Lines_PathTrackLinesLastUntilResetAndTheRopeLineFollowsItsEndsUntilRelease(){
		Make("LineRenderer", typeof(LineRenderer));
		MoveAlongPath cart = Make("Cart", typeof(PlayfieldObject), typeof(MoveAlongPath)).GetComponent<MoveAlongPath>();
		cart.on = MoveAlongPath.On.Message;
		cart.points.AddRange(new[] { Vector3.zero, Vector3.right * 2, Vector3.right * 4 });
		GameObject hero = RopeScene(new Vector3(0, 5.5f, 0));
		Engine.Run(0.2f);
		// The cart's three points give two path lines, and no rope line exists before a throw.
		Assert.Equal(2, Count("VectorLine"));
		Assert.Equal(0, Count("RopeRendererLine"));
		
		Dispatcher.SendMessage("Rope", "RopeThrownTo", "Hero", "Hook");
		Engine.Step();
		Assert.Equal(1, Count("RopeRendererLine"));
		// A long rope is drawn straight: its middle point minus its end is half of end-to-start.
		Near(0, -2.75f, BlackBoard.Read<Vector3>("Hero", "RopeNormal"));
		hero.transform.position = new Vector3(1.1f, 0, 0);
		Engine.Step();
		// With the hero at (1.1, 0), the end-to-start vector is (1.1, -5.5), and half of it is
		// (0.55, -2.75).
		Near(0.55f, -2.75f, BlackBoard.Read<Vector3>("Hero", "RopeNormal"));
		
		// A release naming another source leaves the line in place; only the Hook release removes
		// it.
		Dispatcher.SendMessage("Hero", "RopeConnectionSourceDidRelease", "Other");
		Engine.Step();
		Assert.Equal(1, Count("RopeRendererLine"));
		Dispatcher.SendMessage("Hero", "RopeConnectionSourceDidRelease", "Hook");
		Engine.Step();
		Assert.Equal(0, Count("RopeRendererLine"));
		Dispatcher.SendMessage("Game", "Reset");
		Assert.Equal(0, Count("VectorLine"));
	}
	
	[Fact]
	public void RopeCurve_ShortSlackRopeBowsSidewaysAlongASpline(){
		RopeScene(new Vector3(0, 2, 0));
		Engine.Run(0.2f);
		Dispatcher.SendMessage("Rope", "RopeThrownTo", "Hero", "Hook");
		Engine.Step();
		// Nodes at (2.4, 0.9) and (1.2, 1.3) bow the B-spline: point 7 is (1.822, 1.010), point 14 (0.007, 1.996) by the hook.
		Near(1.8148f, -0.9852f, BlackBoard.Read<Vector3>("Hero", "RopeNormal"));
	}
}
