/*
 * Tests for the level result screen and the score tally screen. Screen puts chapter, level, score
 * and reward limits of 1000, 2000 and 4000 on the blackboard, then builds a GUIResultScreen with
 * its texts and emitters. The result tests send "RefreshState" and run time to watch the score
 * roll up. They also check the high score stored in PlayerPrefs under the chapter and level key.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class ResultTests : SceneTest {
	
	/// <summary>
	/// The result screen as the UI scene holds it: its texts and emitters wired in, the reward
	/// limits serialized, a next-level button under its anchor; the level values on the board.
	/// </summary>
	static GUIResultScreen Screen(int chapter, int level, int score){
		BlackBoard.Write("Game", "Chapter", chapter);
		BlackBoard.Write("Game", "Level", level);
		// The same limits are written to the board as LevelRewardLimit_1 to _3 and set in
		// rewardLimits below.
		for (int i = 1; i <= 3; i++) BlackBoard.Write("Game", "LevelRewardLimit_" + i, new[] { 1000, 2000, 4000 }[i - 1]);
		BlackBoard.Write("Player", "Score", score);
		GUIResultScreen r = Make("Result", typeof(GUIResultScreen)).GetComponent<GUIResultScreen>();
		Make("Next").transform.parent = Make("GUIAnchor_NextLevel").transform;
		GameObject.Find("GUIAnchor_NextLevel").transform.parent = r.transform;
		r.scoreText = New<GUIText>("Score");
		r.rewardText = New<GUIText>("Reward");
		r.highscoreText = New<GUIText>("Highscore");
		r.worldNameText = New<GUIText>("World");
		r.backgroundParticleEmitter = New<ParticleEmitter>("Background");
		r.backgroundParticleEmitter.emit = false;
		r.rewardParticleEmitters = new ParticleEmitter[3];
		for (int i = 0; i < 3; i++){
			r.rewardParticleEmitters[i] = New<ParticleEmitter>("RewardSparks" + i);
			r.rewardParticleEmitters[i].emit = false;
		}
		r.rewardLimits = new[] { 1000, 2000, 4000 };
		return r;
	}
	
	static T New<T>(string name) where T : Component => new GameObject(name).AddComponent<T>();
	
	[Fact]
	public void Results_ScoreRollsUpLightingRewardsAndNewHighScoreIsKept(){
		PlayerPrefs.SetInt("Ch-1-Lv-3-HighScore", 1200);
		// A score of 3000 passes the 1000 and 2000 limits but not 4000, so two rewards are
		// expected.
		GUIResultScreen r = Screen(1, 3, 3000);
		var refreshed = Listen("Game", "RefreshLevelRewards");
		Engine.Step();
		Dispatcher.SendMessage("GUI", "RefreshState");
		// Refresh raises RefreshLevelRewards once and saves the new high score at once. The texts
		// still show the final score and the old high score of 1200, with no reward marks yet.
		Assert.Single(refreshed);
		Assert.Equal(new[] { "3000", "1200", "", "grim graveyard" }, new[] { r.scoreText.text, r.highscoreText.text, r.rewardText.text, r.worldNameText.text });
		Assert.Equal(3000, PlayerPrefs.GetInt("Ch-1-Lv-3-HighScore"));
		Assert.Equal(2, BlackBoard.Read<int>("Game", "NumberOfRewards"));
		
		// At 1.5 s the rolled-up score is past the old best of 1200 but under 2000. The high score
		// text follows it and the first reward is lit, while the background emitter stays off.
		Engine.Run(1.5f);
		int shown = int.Parse(r.scoreText.text);
		Assert.InRange(shown, 1200, 1999);
		Assert.Equal(r.scoreText.text, r.highscoreText.text);
		Assert.Equal("^", r.rewardText.text);
		Assert.True(r.rewardParticleEmitters[0].particleCount > 0);
		Assert.False(r.backgroundParticleEmitter.emit);
		
		Engine.Run(2f);
		// By 3.5 s the roll-up is done: two marks and both texts at 3000. The third emitter is
		// unused and the background emits.
		Assert.Equal(new[] { "3000", "3000", "^^" }, new[] { r.scoreText.text, r.highscoreText.text, r.rewardText.text });
		Assert.Equal(0, r.rewardParticleEmitters[2].particleCount);
		Assert.True(r.backgroundParticleEmitter.emit);
	}
	
	[Theory]
	[InlineData(RuntimePlatform.Android, 1, false)]
	[InlineData(RuntimePlatform.Android, 2, true)]
	[InlineData(RuntimePlatform.WindowsPlayer, 1, true)]
	[InlineData(RuntimePlatform.WindowsPlayer, 2, false)]
	public void Results_LowerScoreKeepsHighScoreAndLastLevelHidesNextButton(RuntimePlatform platform, int chapter, bool next){
		Application.platform = platform;
		PlayerPrefs.SetInt("Ch-" + chapter + "-Lv-16-HighScore", 900);
		// Score 150 is below the stored 900, so the high score is kept. Whether Next shows on
		// level 16 depends on the platform and chapter as listed.
		GUIResultScreen r = Screen(chapter, 16, 150);
		Engine.Step();
		Dispatcher.SendMessage("GUI", "RefreshState");
		Assert.Equal(900, PlayerPrefs.GetInt("Ch-" + chapter + "-Lv-16-HighScore"));
		Assert.Equal(next, r.transform.Find("GUIAnchor_NextLevel/Next").gameObject.active);
		Engine.Run(3f);
		Assert.Equal("150", r.scoreText.text); // at least a point a frame, though 150 / 3 s is under one
		Assert.Equal("900", r.highscoreText.text);
		Assert.Equal(0, BlackBoard.Read<int>("Game", "NumberOfRewards"));
	}
	
	[Fact]
	public void Tally_ScoreDrainsIntoCoinsFourAtATimeAndClickJumpsToTheEnd(){
		BlackBoard.Write("Player", "Score", 10000);
		BlackBoard.Write("Player", "Coins", 5);
		GameObject confetti = new GameObject("Confetti");
		confetti.active = false;
		Make("Highscore", typeof(GUIHighscoreScreen)).GetComponent<GUIHighscoreScreen>().particleEmitter = confetti;
		var score = Listen("Score", "NumberValueDidChange");
		var coins = Listen("Coins", "NumberValueDidChange");
		var total = Listen("Total", "NumberValueDidChange");
		// At 2.2 s a single click jumps the tally to its end.
		Engine.Run(2.2f);
		Input.SetMouseButton(0, true);
		Engine.Step();
		Input.SetMouseButton(0, false);
		Engine.Run(6f);
		// Reads the first argument of each heard change as an int.
		List<int> Values(List<MessageData[]> heard) => heard.ConvertAll(d => d[0].Read<int>());
		// 10000 points drain through 6000 to 0. Coins go from 4 to 12 and finally reset to 0, and
		// the total of 5 held plus the 12 earned gives 17.
		Assert.Equal(new[] { 10000, 6000, 0, 0 }, Values(score));
		Assert.Equal(new[] { 0, 4, 12, 12, 0 }, Values(coins));
		Assert.Equal(new[] { 5, 17 }, Values(total));
		Assert.True(confetti.active);
	}
}
