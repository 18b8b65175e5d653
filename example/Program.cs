/*
 * Builds one small level in code, plays it with scripted mouse clicks and prints the game's
 * messages as they arrive. Main fills the "Game" board first, builds every object, and subscribes
 * its printers before running the engine. It ends by printing the player's position and the Score
 * field of the "Player" board.
 */
using System;
using System.IO;
using UnityEngine;

/// <summary>
/// The start: does the host's part of Unity. It builds one small level the way its scene would,
/// plays it by feeding the engine stand-in's mouse, and prints what happens.
/// </summary>
static class Program {
	
	static int playfield;
	
	static void Main(){
		PlayerPrefs.path = Path.Combine(Path.GetTempPath(), "rope-game-example.prefs");
		// BuildPlayer and Platform read this field, so it must be set before they run.
		playfield = LayerMask.NameToLayer("Playfield");
		
		// What the level loader writes for the level it starts.
		BlackBoard.Write("Game", "Chapter", 1);
		BlackBoard.Write("Game", "Level", 1);
		BlackBoard.Write("Game", "LevelParTime", 30f);
		for (int i = 1; i <= 3; i++){
			// The limits come out as 100, 200 and 300 for rewards 1 to 3.
			BlackBoard.Write("Game", "LevelRewardLimit_" + i, 100 * i);
		}
		
		GameObject cameraObject = new GameObject("FollowCamera");
		cameraObject.tag = "MainCamera";
		cameraObject.transform.position = new Vector3(0, 0, -10);
		Camera camera = cameraObject.AddComponent<Camera>();
		camera.orthographicSize = 8;
		TrackingCamera tracking = cameraObject.AddComponent<TrackingCamera>();
		tracking.focusCamera = camera;
		tracking.minWidth = tracking.minHeight = -100;
		tracking.maxWidth = tracking.maxHeight = 100;
		
		GameObject input = new GameObject("Input");
		DpadProperties dpad = input.AddComponent<DpadProperties>();
		dpad.dpadControlScheme = DpadProperties.DpadControlScheme.None;
		// DpadProperties writes these to the "Dpad" board again in its Start, so values set after
		// AddComponent still reach the board; TouchToTarget is stored as the int 3.
		dpad.ropeControlScheme = DpadProperties.RopeControlScheme.TouchToTarget;
		input.AddComponent<GeneralInput>();
		
		GameObject player = BuildPlayer(Vector3.zero);
		GameObject[] platforms = {
			Platform("Platform_1", new Vector3(3, 5, 0)),
			Platform("Platform_2", new Vector3(6, 5, 0)),
			Platform("Platform_3", new Vector3(9, 5, 0)),
		};
		Coin("Coin_1", new Vector3(3, -3, 0));
		
		GameObject score = new GameObject("ScoreRenderer");
		NumberRenderer numbers = score.AddComponent<NumberRenderer>();
		numbers.digitCount = 6;
		for (int i = 0; i < 10; i++){
			// Ten prefabs, indexed by the digit they show.
			numbers.digitPrefabs[i] = Digit(i);
		}
		score.AddComponent<GUIScoreIndicator>();
		
		new GameObject("RopeRenderer").AddComponent<RopeRenderer>();
		GameObject fire = new GameObject("Fire");
		fire.AddComponent<Fire>().fireEmitter = fire.AddComponent<ParticleEmitter>();
		
		// The Dispatcher delivers only to subscriptions that exist when a message is sent, so
		// these must be in place before Engine.Run.
		Print("Rope", "RopeThrownTo", data => data[0].Read<string>() + " ropes " + data[1].Read<string>());
		Print("Rope", "RopeDidRelease", data => data[0].Read<string>() + " lets go of " + data[1].Read<string>());
		Print("Player", "DidCollect", data => "collected " + data[0].Read<string>() + " (" + data[2].Read<string>() + ")");
		Print("Player", "ScoreDidChange", data => "score " + data[0].Read<int>());
		Print("Player", "DidExecuteTrick", data => "trick " + data[0].Read<string>());
		Print("Player", "PlayerDidDie", data => "the player died");
		Print("Game", "LevelCleared", data => "level cleared");
		
		Engine.Run(0.2f);
		// Clicks go in array order, each aimed at the screen point over a platform's centre.
		foreach (GameObject platform in platforms){
			Click(camera.WorldToScreenPoint(platform.transform.position));
			Engine.Run(1.5f);
		}
		
		// A Score field that was never written reads as 0.
		Console.WriteLine("player at " + player.transform.position + ", score " + BlackBoard.Read<int>("Player", "Score"));
	}
	
	/// <summary>
	/// The player as its prefab holds it: beside the Britney figure under one parent.
	/// </summary>
	static GameObject BuildPlayer(Vector3 position){
		GameObject root = new GameObject("PlayerRoot");
		// Britney and Player are siblings under the root, not parent and child.
		new GameObject("Britney").transform.parent = root.transform;
		GameObject player = new GameObject("Player");
		player.transform.parent = root.transform;
		player.transform.position = position;
		player.tag = "Player";
		player.layer = playfield;
		player.AddComponent<SphereCollider>();
		// Frozen in z, the player stays in the z = 0 plane of the platforms and the coin.
		player.AddComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezePositionZ;
		player.AddComponent<PlayfieldObject>();
		PlayerStats stats = player.AddComponent<PlayerStats>();
		stats.comboScores = new int[] { 50, 100, 200 };
		// Empty arrays are set rather than left null.
		stats.scoreFloaterScores = new int[0];
		stats.scoreFloaterPrefabs = new GameObject[0];
		GameObject coinEffect = new GameObject("CoinCollectionEmitter");
		coinEffect.transform.parent = player.transform;
		stats.coinCollectionEmitter = coinEffect.AddComponent<ParticleEmitter>();
		player.AddComponent<Rope>();
		player.AddComponent<RopeController>();
		player.AddComponent<TrickController>();
		return player;
	}
	
	static GameObject Platform(string name, Vector3 position){
		GameObject platform = new GameObject(name);
		platform.transform.position = position;
		platform.layer = playfield;
		platform.AddComponent<SphereCollider>();
		platform.AddComponent<PlayfieldObject>().isRopable = true;
		return platform;
	}
	
	static void Coin(string name, Vector3 position){
		GameObject coin = new GameObject(name);
		coin.transform.position = position;
		// As a trigger, the coin has no solid contact.
		coin.AddComponent<SphereCollider>().isTrigger = true;
		coin.AddComponent<PlayfieldObject>();
		coin.AddComponent<Collectable>().collectableType = Collectable.CollectableType.Coin;
	}
	
	/// <summary>
	/// A blank digit placeholder carrying the roll clips the number display plays.
	/// </summary>
	static GameObject Digit(int value){
		GameObject digit = Engine.Prefab(new GameObject("Digit" + value));
		Animation animation = digit.AddComponent<Animation>();
		// Both roll clips last a quarter second.
		animation.AddClip(new AnimationClip { name = "rollin", length = 0.25f }, "rollin");
		animation.AddClip(new AnimationClip { name = "rollout", length = 0.25f }, "rollout");
		return digit;
	}
	
	static void Click(Vector3 screenPoint){
		Input.SetMousePosition(screenPoint);
		// The button is held down for one step and released on the next, so each click spans two
		// frames.
		Input.SetMouseButton(0, true);
		Engine.Step();
		Input.SetMouseButton(0, false);
		Engine.Step();
	}
	
	static void Print(string domain, string message, Func<MessageData[], string> describe){
		// The time is padded to six characters with two decimals, so 1.5 prints as "  1.50s".
		Dispatcher.Subscribe(domain, message, (Subscription sub) =>
			Console.WriteLine(string.Format("{0,6:0.00}s  {1}", Time.time, describe(sub.data))));
	}
}
