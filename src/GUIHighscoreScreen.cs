/*
 * A timed coroutine for the results screen. It shows the score, rate and coin totals, counts the
 * score down into bonus coins, and then adds those coins to the collected total using scripted
 * scale and move animations. At the end, a timer enables the particle emitter. A mouse click jumps
 * the score and bonus coin displays to their final values.
 */
using UnityEngine;
using System.Collections;

public class GUIHighscoreScreen : GameScript {
	
	int totalScore = 60657;
	int collectedCoins = 329;
	int multiplier = 12;
	
	int originalTotalScore = 0;
	
	int scoreCoins = 0;
	int totalMultiplier;
	public GameObject particleEmitter;
	
	IEnumerator Start () {
		totalScore = BlackBoard.Read<int>("Player", "Score");
		collectedCoins = BlackBoard.Read<int>("Player", "Coins");

		originalTotalScore = totalScore;
		// The bonus rate in integer maths: 10000 / 12 = 833, so bonus coins = score / 833.
		totalMultiplier = 10000 / multiplier;
		
		yield return new WaitForSeconds(0.6f);
		SendMessage("Score", "NumberValueDidChange", totalScore);
		SendMessage("Rate", "NumberValueDidChange", multiplier);
		SendMessage("Coins", "NumberValueDidChange", 0);
		SendMessage("Total", "NumberValueDidChange", collectedCoins);
		
		yield return new WaitForSeconds(1.5f);
		
		// Each 0.2-second step removes 4000 points and adds 4 coins, capped at the final bonus.
		// Example: score 10000 with a cap of 12 goes to 6000 and 4 coins, then 2000 and 8; the
		// loop stops below 4000, and SetTotalScoreAndCoins later shows 0 and 12.
		while(totalScore > 3999)
		{
			totalScore = Mathf.Clamp(totalScore - 4000, 0, totalScore);
			scoreCoins = Mathf.Clamp(scoreCoins + 4, 0, originalTotalScore / totalMultiplier);

			SendMessage("Score", "NumberValueDidChange", totalScore);
			SendMessage("Coins", "NumberValueDidChange", scoreCoins);
			yield return new WaitForSeconds(0.2f);
		}
		SendMessage("Score", "ITweenAnimationDidStart", "Scale");
		SendMessage("Score", "ITweenAnimationDidStart", "Move");
		yield return new WaitForSeconds(0.7f);
		SendMessage("Rate", "ITweenAnimationDidStart", "Scale");
		SendMessage("Rate", "ITweenAnimationDidStart", "Move");
		
		SendMessage("Coins", "ITweenAnimationDidStart", "Move");
		SetTotalScoreAndCoins();
		
		yield return new WaitForSeconds(0.7f);
		yield return new WaitForSeconds(1.2f);
		SendMessage("Coins", "NumberValueDidChange", 0);
		SendMessage("Total", "NumberValueDidChange", collectedCoins + scoreCoins);
		SendMessage("Total", "ITweenAnimationDidStart", "Scale");
		
		yield return new WaitForSeconds(0.5f);
		
		SendMessage("Coins", "ITweenAnimationDidStart", "Scale");
		SendMessage("Coins", "ITweenAnimationDidStart", "Move2");
		SendMessage("Total", "ITweenAnimationDidStart", "Move");
		SendMessage("EndingText", "ITweenAnimationDidStart", "Scale");
		
		Timer.Add(1.5f, EnableEmitter);
	}
	
	void EnableEmitter()
	{
		particleEmitter.SetActiveRecursively(true);
	}

	
	void Update () {
		if(Input.GetMouseButtonDown(0))
		{
			SetTotalScoreAndCoins();
		}
	}
	
	void SetTotalScoreAndCoins()
	{
		totalScore = 0;
		scoreCoins = originalTotalScore / totalMultiplier;
		SendMessage("Score", "NumberValueDidChange", totalScore);
		SendMessage("Coins", "NumberValueDidChange", scoreCoins);
	}
}
