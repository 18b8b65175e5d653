/*
 * Shows the end-of-level result. RefreshState reads the score, the reward limits and the stored
 * high score, saves a new high score, counts rewards and resets the display. Update then rolls the
 * shown score up from 0 to the target. It fires one reward emitter each time a limit is passed and
 * turns on the background emitter once the target is reached.
 */
using UnityEngine;

public class GUIResultScreen : GameScript
{
    public GUIText scoreText;
    public GUIText rewardText;
    public GUIText highscoreText;
	public GUIText worldNameText;
	
    public int targetScore;
    public int currentDisplayedScore;
    public int currentDisplayedHighscore;
    public int scorePerSecond;
    public ParticleEmitter backgroundParticleEmitter;
    public ParticleEmitter[] rewardParticleEmitters;
    public int[] rewardLimits;
    public int rewardEmitterIndex;

    public float scoreRollupTime = 3; /* seconds */

    /// <summary>
    /// Indexed by reward count, so entry 1 is one reward mark and only three emitters have a
    /// string.
    /// </summary>
    string[] rewardStrings = new string[] { string.Empty, "^", "^^", "^^^" };

    //-----------------------------------------

    void Start()
    {
        base.Start();
        Subscribe("GUI", "RefreshState", RefreshState);

        if (scoreText == null || rewardText == null)
        {
			Debug.LogError("GUIResultScreen cannot find score text");
        }

        rewardEmitterIndex = 0;
    }

    //-----------------------------------------

    void Update()
    {
		// Rate is chosen so the rollup takes about scoreRollupTime seconds, e.g. 3000 over 3 s
		// gives 1000 per second. At least one point is added a frame, so small scores roll up too.
		scorePerSecond = (int)(targetScore / scoreRollupTime);
        currentDisplayedScore += Mathf.Max(1, (int)(scorePerSecond * Time.deltaTime));
        currentDisplayedScore = Mathf.Min(currentDisplayedScore, targetScore);
        scoreText.text = currentDisplayedScore.ToString();
        // Once the rollup passes the old high score, the high score text follows the rolling
        // score.
        if (currentDisplayedScore > currentDisplayedHighscore)
        {
            highscoreText.text = scoreText.text;
        }

        // At most one reward fires per frame. rewardLimits needs an entry for each emitter, and
        // RefreshState supplies three.
        if (rewardEmitterIndex < rewardParticleEmitters.Length && currentDisplayedScore >= rewardLimits[rewardEmitterIndex])
        {
            rewardParticleEmitters[rewardEmitterIndex].Emit();
            rewardText.text = rewardStrings[rewardEmitterIndex + 1];
            rewardEmitterIndex++;
        }

        if (currentDisplayedScore == targetScore)
        {
            backgroundParticleEmitter.emit = true;
        }
    }

    //-----------------------------------------

    void OnEnable()
    {
        base.OnEnable();
    }

    //-----------------------------------------

    private void RefreshState(Subscription subscription)
    {
        int limit1 = BlackBoard.Read<int>("Game", "LevelRewardLimit_1");
        int limit2 = BlackBoard.Read<int>("Game", "LevelRewardLimit_2");
        int limit3 = BlackBoard.Read<int>("Game", "LevelRewardLimit_3");

		string[] worldNames = new string[] {"grim graveyard", "forbidden forest"};
		int chapter = BlackBoard.Read<int>("Game", "Chapter");

		int[] limits = new int[] { limit1, limit2, limit3 };

        int levelNumber = BlackBoard.Read<int>("Game", "Level");
        string HighScorePrefName = "Ch-" + chapter + "-Lv-" + levelNumber + "-HighScore";

        int score = BlackBoard.Read<int>("Player", "Score");
        int highscore = PlayerPrefsUtils.GetInt(HighScorePrefName, 0);

        backgroundParticleEmitter.ClearParticles();
        backgroundParticleEmitter.emit = false;
        rewardEmitterIndex = 0;

        currentDisplayedHighscore = highscore;

        if (score > highscore)
        {
            int newHighscore = score;
            PlayerPrefsUtils.SetInt(HighScorePrefName, ref newHighscore);
        }

        // The display starts from the previous high score even if a new one was just saved, so the
        // rollup overtakes it in view.
        highscoreText.text = currentDisplayedHighscore.ToString();
        scoreText.text = score.ToString();
		worldNameText.text = worldNames[chapter-1];

        rewardLimits = limits;
        targetScore = score;
        currentDisplayedScore = 0;

        // Each limit the score reaches adds 1 to a start of -1. Limits 100, 200, 300 with a score
        // of 250 give 1, so 2 is written after the +1 below.
        int rewards = -1;
        for (int i = 0; i < limits.Length; ++i)
            rewards += Mathf.FloorToInt(Mathf.Clamp01((float)score / limits[i]));

        rewardText.text = string.Empty;

        BlackBoard.Write("Game", "NumberOfRewards", rewards+1);
        BlackBoard.Commit();

        this.SendMessage("Game", "RefreshLevelRewards");

		// The next-level button is hidden for chapter 1 level 16 on Android and for chapter 2
		// level 16 on other platforms.
		if(Application.platform == RuntimePlatform.Android)
		{
			if(levelNumber == 16 && chapter == 1)
			{
				Transform next = transform.Find("GUIAnchor_NextLevel");
				if (next)
					next.gameObject.SetActiveRecursively(false);
			}
		}
		else
		{
			if(levelNumber == 16 && chapter == 2)
			{
				Transform next = transform.Find("GUIAnchor_NextLevel");
				if (next)
					next.gameObject.SetActiveRecursively(false);
			}
		}
    }
}
