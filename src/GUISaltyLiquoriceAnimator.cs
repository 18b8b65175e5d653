using UnityEngine;

/// <summary>
/// Fills the reward icons during play as the score passes each limit and flashes when a new one is
/// reached.
/// </summary>
public class GUISaltyLiquoriceAnimator : GameScript
{
    public Renderer[] saltyLiquorices;
    private Vector3[] saltyLiquoricesPositions;
    private int previousMaxRewards;
    private int previousScore;
    private new Camera camera; 
	
	GameObject collectFlash;
	Animation cfAnimation;

    void Start()
    {
        camera = GameObject.Find("GUICamera").camera;
		collectFlash = GameObject.Find("collectflash_GUI");
		if (collectFlash != null)
		{
			collectFlash.transform.parent = transform;
			cfAnimation = collectFlash.animation;
		}
        saltyLiquoricesPositions = new Vector3[saltyLiquorices.Length];
        for (int i = 0; i < saltyLiquoricesPositions.Length; i++)
        {
            // Gets positions expressed as screen space coords.
            saltyLiquoricesPositions[i] = camera.WorldToViewportPoint(saltyLiquorices[i].transform.position);
            // Sets the coordinates back to world space using the main camera.
            saltyLiquoricesPositions[i] = Camera.main.ViewportToWorldPoint(saltyLiquoricesPositions[i]);
        }
    }

    void Update()
    {
        int score = BlackBoard.Read<int>("Player", "Score");
        int limit1 = BlackBoard.Read<int>("Game", "LevelRewardLimit_1");
        int limit2 = BlackBoard.Read<int>("Game", "LevelRewardLimit_2");
        int limit3 = BlackBoard.Read<int>("Game", "LevelRewardLimit_3");
        int[] rewardLimits = new int[] { limit1, limit2, limit3 };

        float[] rewards = new float[3];

        // In the intro level the counter moves below 0 so we have to reset it.
        if (score < previousScore)
        {
            previousMaxRewards = 0;
            previousScore = 0;
        }

        // Find which salty liquorice is the one being filled at the moment
        // = determine current reward index - might be one below it though 
        int i = 0;
        // i ends as the index of the first unfilled reward, or Length when all are filled.
        for (; i < saltyLiquorices.Length; i++)
        {
            float reward = (float)score / rewardLimits[i];
            reward = Mathf.Clamp01(reward);
            rewards[i] = reward;
            if (reward < 1)
            {
                break;
            }
        }
        BlackBoard.Write("Game", "NumberOfRewards", i);

        // Check if we unlocked a new reward
        if (i > previousMaxRewards)
        {
            // The flash moves to the reward just earned before playing.
            transform.localPosition = saltyLiquorices[i - 1].transform.localPosition;

			cfAnimation.Play();
			this.SendMessage("Game", "GainedReward_"+i, new object[]{});
		}
        previousMaxRewards = i;

        for (int j = 0; j < saltyLiquorices.Length; j++)
        {
			// Threshold of 0.98 lets an icon look full slightly before its limit is reached.
			if (rewards[j] >= 0.98f)
			{
                saltyLiquorices[j].material.SetFloat("_FillAmount", 1.0f);
			}
			else
			{
                saltyLiquorices[j].material.SetFloat("_FillAmount", 0.0f);
			}
        }

        previousScore = score;
    }
}
