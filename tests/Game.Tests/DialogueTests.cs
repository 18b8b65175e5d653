/*
 * Runs talking-head dialogues end to end. One kind is a scene dialogue box started by a cue or an
 * Activate message. The other is the talking-head control's dynamic box, filled from its map by
 * name or by a mapped game event. Dialog builds a box with its talker anchors, heads, bubbles and
 * texts; Heads adds the dialogue camera, the comment bar at y 3 and the control. Tests step once,
 * send messages, run the engine for typing time and click. Starts and finishes are read from
 * DialogueControl messages, and typed text from the top text.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class DialogueTests : SceneTest {
	
	/// <summary>
	/// A dialogue box as the scene holds one: two talker anchors with heads and bubbles, the top
	/// and bottom texts, and one entry typed at 20 characters a second.
	/// </summary>
	static TalkingHeadDialog Dialog(string name, string text){
		GameObject d = new GameObject(name);
		foreach (string side in new[] { "Talker_0", "Talker_1" }){
			Transform t = new GameObject(side).transform;
			t.parent = d.transform;
			// Each talker anchor gets both heads and both bubble styles, so an entry's talker and
			// style pick which ones show.
			foreach (string part in new[] { "head_britney", "head_gator", "bubble_normal_l", "bubble_threat_l" }) new GameObject(part).transform.parent = t;
		}
		Make("Dialog_0_Top", typeof(GUIText)).transform.parent = d.transform;
		Make("Dialog_1_Bottom", typeof(GUIText)).transform.parent = d.transform;
		TalkingHeadDialog dialog = d.AddComponent<TalkingHeadDialog>();
		// At 0.05 s per character, "Hi!" types in 0.15 s, well inside the 0.6 s the tests wait.
		dialog.entries.Add(new TalkingHeadDialog.Entry { name = TalkingHeadDialog.Name.britney, bubbleStyle = TalkingHeadDialog.BubbleStyle.normal_l,
			typingSpeed = 0.05f, skipableDelay = 5f, isClearedWhenFinished = true, dialog = text });
		return dialog;
	}
	
	/// <summary>
	/// The dialogue camera, the comment bar and the talking-head control with its dynamic box.
	/// </summary>
	static GameObject Heads(params TalkingHeadControl.TalkingHeadControlEntry[] map){
		Make("DialogCamera", typeof(Camera));
		Make("GUICommentBar", new Vector3(0, 3, 0), typeof(GUICommentBar));
		GameObject control = new GameObject("TalkingHeads");
		// The dynamic box sits under the control and is the one that mapped entries are shown in.
		Dialog("dialogue_dynamic", "").transform.parent = control.transform;
		control.AddComponent<TalkingHeadControl>().talkingheadControlMap = map;
		return control;
	}
	
	static string Top(TalkingHeadDialog d){
		return d.transform.Find("Dialog_0_Top").GetComponent<GUIText>().text;
	}
	
	[Fact]
	public void Dialogues_JokerCueRunsNextDialogTypedWithHeadAndCommentBarClickEndsIt(){
		Heads();
		TalkingHeadDialog dialog = Dialog("Dialog_0", "Hi!");
		Make("Joker", typeof(Joker));
		var started = Listen("DialogueControl", "DialogueDidStart");
		var finished = Listen("DialogueControl", "DialogueDidFinish");
		Transform bar = GameObject.Find("GUICommentBar").transform;
		Engine.Step();
		// Bada/Bum is the Joker's cue. It starts Dialog_0 at once, before any further step.
		Dispatcher.SendMessage("Bada", "Bum");
		Assert.Equal("Dialog_0", started[0][0].Read<string>());
		Engine.Run(0.6f);
		Assert.Equal("Hi!", Top(dialog));
		Transform talker = dialog.transform.Find("Talker_0");
		// Only the entry's talker head and bubble style are shown.
		Assert.Equal(new[] { true, false, true, false }, new[] { "head_britney", "head_gator", "bubble_normal_l", "bubble_threat_l" }.Select(n => talker.Find(n).gameObject.active));
		// The comment bar moves from y 3 to 0 while the dialogue shows, and returns 0.7 s after it
		// ends.
		Assert.Equal(0f, bar.position.y, 3);
		Assert.Empty(finished);
		
		Click();
		Assert.Equal("Dialog_0", finished[0][0].Read<string>());
		// The entry is cleared when finished, so the click empties the top text.
		Assert.Equal("", Top(dialog));
		Engine.Run(0.7f);
		Assert.Equal(3f, bar.position.y, 3);
	}
	
	[Fact]
	public void Dialogues_ClickEndsAWaitingLineThenTheNextIsTypedAndTheLastFinishes(){
		Heads();
		TalkingHeadDialog dialog = Dialog("Dialog_1", "Hi!");
		dialog.entries[0].isWaitingForInput = true;
		dialog.entries[0].skipableDelay = 0f;
		dialog.entries[0].messageEvent = TalkingHeadDialog.MessageEvent.OnInput;
		dialog.entries[0].domain = "Tutorial";
		dialog.entries[0].message = "DidRead";
		dialog.entries.Add(new TalkingHeadDialog.Entry { name = TalkingHeadDialog.Name.gator, typingSpeed = 0.05f, isWaitingForInput = true, dialog = "Go" });
		var finished = Listen("DialogueControl", "DialogueDidFinish");
		var read = Listen("Tutorial", "DidRead");
		Engine.Step();
		Dispatcher.SendMessage("Dialog_1", "Activate");
		Engine.Run(0.6f);
		Assert.Equal("Hi!", Top(dialog));
		// The next line on the same side does not take over the head while this one shows.
		Assert.True(dialog.transform.Find("Talker_0/head_britney").gameObject.active);
		Assert.Empty(read);
		// The click ends the waiting line and, because its message event is OnInput, sends
		// Tutorial/DidRead. The next line types in the following 0.6 s.
		Click();
		Assert.Single(read);
		Assert.Equal("", Top(dialog));
		Engine.Run(0.6f);
		Assert.Equal("Go", Top(dialog));
		Assert.Empty(finished);
		Click();
		Assert.Single(finished);
	}
	
	[Fact]
	public void Dialogues_ScreenShownWhileTypingEndsTheDialogOnceAndForGood(){
		Heads();
		TalkingHeadDialog dialog = Dialog("Dialog_0", "Hello there");
		var finished = Listen("DialogueControl", "DialogueDidFinish");
		Engine.Step();
		Dispatcher.SendMessage("Dialog_0", "Activate");
		Engine.Run(0.3f);
		// At 0.3 s only 6 of the 11 characters are typed, and showing a screen ends the dialogue
		// right away.
		Dispatcher.SendMessage("UI", "ShowScreen", "RestartLevel");
		Assert.Single(finished);
		Engine.Run(1f);
		Assert.Equal("", Top(dialog));
		Engine.Run(6f);
		Dispatcher.SendMessage("UI", "ShowScreen", "RestartLevel");
		// A second ShowScreen later finds nothing running and sends no further finish.
		Assert.Single(finished);
	}
	
	[Fact]
	public void Dialogues_ByNameRunsTheMappedLineAndATutorialLineStaysForItsUnskipableDelay(){
		BlackBoard.Write("Game", "TutorialLevel", true);
		TalkingHeadDialog dynamic = Heads(new TalkingHeadControl.TalkingHeadControlEntry { dialogueName = "tip", domain = "Game", message = "Tip",
			talker = TalkingHeadDialog.Name.britney, showDuringTutorial = true, dialogue = "Swing!" }).GetComponentInChildren<TalkingHeadDialog>();
		var started = Listen("DialogueControl", "DialogueDidStart");
		var finished = Listen("DialogueControl", "DialogueDidFinish");
		Engine.Step();
		// An unmapped name starts nothing.
		Dispatcher.SendMessage("DialogueControl", "RunDialogueByName", "nothing");
		Assert.Empty(started);
		Dispatcher.SendMessage("DialogueControl", "RunDialogueByName", "tip");
		Assert.Single(started);
		Engine.Run(6f);
		// In a tutorial level the line outlasts a click after 6 s and finishes only by 12 s.
		Click();
		Assert.Equal("Swing!", Top(dynamic));
		Assert.Empty(finished);
		Engine.Run(6f);
		Assert.Single(finished);
	}
	
	[Fact]
	public void Dialogues_OneRequestedWhileAnotherShowsRunsWhenThatOneFinishes(){
		Heads();
		Dialog("Dialog_0", "Hi!");
		TalkingHeadDialog second = Dialog("Dialog_1", "Bye!");
		var started = Listen("DialogueControl", "DialogueDidStart");
		Engine.Step();
		Dispatcher.SendMessage("Dialog_0", "Activate");
		Engine.Run(0.6f);
		Dispatcher.SendMessage("Dialog_1", "Activate");
		// A DialogueDidStart for Dialog_1 is already recorded right after the request. Its text is
		// typed 0.6 s later, with the bar still down.
		Assert.Equal("Dialog_1", started[1][0].Read<string>());
		Engine.Run(0.6f);
		Assert.Equal("Bye!", Top(second));
		Assert.Equal(0f, GameObject.Find("GUICommentBar").transform.position.y, 3);
	}
	
	[Theory]
	[InlineData(false, false, 1)]
	[InlineData(false, true, 2)]
	[InlineData(true, false, 0)]
	public void Dialogues_MappedEventFillsLevelValuesRepeatsOnlyIfAlwaysShownNotInTutorial(bool tutorial, bool alwaysShow, int runs){
		BlackBoard.Write("Game", "Chapter", 1);
		BlackBoard.Write("Game", "Level", 2);
		BlackBoard.Write("Game", "LevelParTime", 45.7f);
		BlackBoard.Write("Game", "LevelRewardLimit_3", 300);
		BlackBoard.Write("Game", "TutorialLevel", tutorial);
		// %c becomes the chapter-level pair 1-2, and %p the par time 45.7 cut to 45. %h becomes
		// half of it, 22.85 cut to 22, and %3 becomes reward limit 3, which is 300.
		GameObject heads = Heads(new TalkingHeadControl.TalkingHeadControlEntry { dialogueName = "hurry", domain = "Game", message = "ParTimeHalfWayPassed",
			talker = TalkingHeadDialog.Name.gator, alwaysShow = alwaysShow, dialogue = "%c: %p s, %h to go, %3 for gold" });
		var started = Listen("DialogueControl", "DialogueDidStart");
		Engine.Step();
		Dispatcher.SendMessage("Game", "ParTimeHalfWayPassed");
		// The event is sent twice. The line runs once unless alwaysShow is set, and not at all in
		// a tutorial level, where showDuringTutorial is left off.
		Dispatcher.SendMessage("Game", "ParTimeHalfWayPassed");
		Engine.Run(2.5f);
		Assert.Equal(runs, started.Count);
		TalkingHeadDialog dynamic = heads.GetComponentInChildren<TalkingHeadDialog>();
		Assert.Equal(runs > 0 ? "1-2: 45 s, 22 to go, 300 for gold" : "", Top(dynamic));
	}
}
