using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Base of every test: a fresh engine, boards, input and PlayerPrefs file, and a record of the
/// messages a test listens to.
/// </summary>
public abstract class SceneTest : IDisposable {
	
	readonly List<Subscription> listening = new List<Subscription>();
	
	protected SceneTest(){
		Engine.Reset();
		foreach (string board in BlackBoard.GetAllBoardNames()){
			BlackBoard.Clear(board);
		}
		PlayerPrefs.path = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid() + ".prefs");
		Screen.width = 640;
		Screen.height = 960;
		Application.platform = RuntimePlatform.WindowsPlayer;
		Time.timeScale = 1f;
		UnityEngine.Random.seed = 1;
	}
	
	public void Dispose(){
		foreach (Subscription subscription in listening){
			subscription.UnSubscribe();
		}
		Engine.Reset();
		File.Delete(PlayerPrefs.path);
	}
	
	/// <summary>
	/// Every delivery of domain/message from now on, one array of arguments each.
	/// </summary>
	protected List<MessageData[]> Listen(string domain, string message){
		List<MessageData[]> heard = new List<MessageData[]>();
		Subscription subscription = null;
		subscription = Dispatcher.Subscribe(domain, message, (Subscription sub) => heard.Add(sub.data));
		listening.Add(subscription);
		return heard;
	}
	
	/// <summary>
	/// A mouse press and release where the mouse is, a frame each.
	/// </summary>
	protected static void Click(){
		Input.SetMouseButton(0, true);
		Engine.Step();
		Input.SetMouseButton(0, false);
		Engine.Step();
	}
	
	/// <summary>
	/// A scene object with the given components added in order, optionally under a parent.
	/// </summary>
	protected static GameObject Make(string name, params Type[] components){
		GameObject gameObject = new GameObject(name);
		foreach (Type type in components){
			gameObject.AddComponent(type);
		}
		return gameObject;
	}
	
	protected static GameObject Make(string name, Vector3 position, params Type[] components){
		GameObject gameObject = Make(name, components);
		gameObject.transform.position = position;
		return gameObject;
	}
	
	/// <summary>
	/// The player as its scene holds it, kept still, with the given extra components.
	/// </summary>
	protected static GameObject Player(Vector3 at, params Type[] more){
		GameObject player = PlayerObject(at, typeof(PlayfieldObject));
		player.rigidbody.isKinematic = true;
		foreach (Type type in more){
			player.AddComponent(type);
		}
		return player;
	}
	
	/// <summary>
	/// "Player" tagged so on the playfield layer, with a collider, a body and then the given scripts
	/// in order (their Start runs in that order).
	/// </summary>
	static GameObject PlayerObject(Vector3 at, params Type[] scripts){
		GameObject player = Make("Player", at, typeof(SphereCollider), typeof(Rigidbody));
		foreach (Type type in scripts){
			player.AddComponent(type);
		}
		player.tag = "Player";
		player.layer = LayerMask.NameToLayer("Playfield");
		return player;
	}
	
	/// <summary>
	/// The player as the game's scene holds it: beside "Britney" under one parent, moving only in x
	/// and y, with the given scripts in order. Make the main camera first.
	/// </summary>
	protected static GameObject ScenePlayer(Vector3 at, params Type[] scripts){
		Transform root = new GameObject("PlayerRoot").transform;
		new GameObject("Britney").transform.parent = root;
		GameObject player = PlayerObject(at, scripts);
		player.transform.parent = root;
		player.rigidbody.constraints = RigidbodyConstraints.FreezePositionZ;
		return player;
	}
	
	/// <summary>
	/// The main camera, "FollowCamera" at z -10, with the given components.
	/// </summary>
	protected static Camera MainCamera(params Type[] more){
		GameObject camera = Make("FollowCamera", new Vector3(0, 0, -10), typeof(Camera));
		foreach (Type type in more){
			camera.AddComponent(type);
		}
		camera.tag = "MainCamera";
		return camera.camera;
	}
	
	/// <summary>
	/// The GUI camera and GUIInput reading touches through it, with the given input scripts beside it.
	/// </summary>
	protected static void GuiInput(params Type[] more){
		GameObject camera = Make("GUICamera", new Vector3(0, 0, -10), typeof(Camera));
		GameObject input = Make("GUIInput", typeof(GUIInput));
		input.GetComponent<GUIInput>().camera = camera.camera;
		foreach (Type type in more){
			input.AddComponent(type);
		}
	}
	
	/// <summary>
	/// A prefab (an asset: no callbacks until instantiated) with the given components.
	/// </summary>
	protected static GameObject Prefab(string name, params Type[] components){
		GameObject gameObject = Engine.Prefab(new GameObject(name));
		foreach (Type type in components){
			gameObject.AddComponent(type);
		}
		return gameObject;
	}
}
