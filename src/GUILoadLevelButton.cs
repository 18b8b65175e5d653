/*
 * Level-select button for one level. It takes its chapter and level from its object name, shows
 * the child visuals that match the saved completion, and loads the level when pressed. Refresh
 * reads completion from player prefs, capped at 3, with -1 meaning unplayed. It toggles the
 * children and the number label, then stores the value in ourRewards for the screen's reward
 * total. The first Refresh also sends the level's blocks, thresholds and timings to the game.
 */
using UnityEngine;

public class GUILoadLevelButton : GUIButton
{
    public string levelBlocks = string.Empty;
    public GameObject levelNumberPrefab;
    public bool tutorialLevel;
    public float bonusRemoveTimeout = 2f;
    public int[] rewardScoreTresholds;
    public float parTime;

    private int ourChapter;
    private int ourLevel;
    private string progression = string.Empty;
    public int ourRewards = -1;
    private bool didSequenceUpdate;

    private GameObject levelNumber;

    void Awake()
    {
        // Fields 1 and 3 of the underscore-split name are parsed, so a name like a_2_b_5 gives
        // chapter 2, level 5. A name without numbers in those places throws.
        ourChapter = int.Parse(this.name.Split('_')[1]);
        ourLevel = int.Parse(this.name.Split('_')[3]);
    }

    void Start()
    {
        base.Start();
        Subscribe("GUI", "RefreshState", Refresh);

        // The label is created once and named number so that Refresh can find and toggle it.
        if (levelNumber == null && levelNumberPrefab)
        {
            GameObject lvlNumber = (GameObject)GameObject.Instantiate(levelNumberPrefab);
            lvlNumber.name = "number";
            lvlNumber.transform.parent = this.transform;
            lvlNumber.transform.localPosition = new Vector3(-0.3f, 1f, -0.5f);
            lvlNumber.transform.localScale = new Vector3(2f, 2f, 2f);

            TextMesh tmesh = lvlNumber.GetComponent<TextMesh>();
            tmesh.text = ourLevel.ToString();
        }

        Refresh();

        
    }

    void OnEnable()
    {
        base.OnEnable();
        Refresh();
    }

    void Update()
    {
    }

    void Refresh()
    {
        progression = PersistentStorage.Read<string>(name + "_Progression");
        int completion = Mathf.Min(PlayerPrefsUtils.GetInt("Ch-" + ourChapter + "-Lv-" + ourLevel + "-Completion", -1), 3);
        int ch1l16compl     = PlayerPrefsUtils.GetInt("Ch-1-Lv-16-Completion", -1);
        int lastLoadedChapter = PlayerPrefsUtils.GetInt("LastLoadedChapter", 0);
        int lastLoadedLevel = PlayerPrefsUtils.GetInt("LastLodadedLevel", 1);
        int levelCount = PlayerPrefsUtils.GetInt("Ch-" + ourChapter + "-MaxLevel", 1);

        string whichCompletion = "level_played_"+completion;
        // A level is current when it equals the chapter's highest reached level. Chapter 2 has no
        // current level until chapter 1 level 16 has a completion entry.
        bool currentLevel = ourLevel == levelCount;

        if (ch1l16compl == -1 && ourChapter == 2)
            currentLevel = false;

        bool toggleNumber = false;
        GameObject theNumber = null;
        if (completion > -1 || currentLevel)
            toggleNumber = true;

        foreach (Transform child in transform)
        {
            // A child is shown if it matches one of three cases: the played visual for this
            // completion (for example level_played_3) when the level is not current, the inactive
            // visual for an unplayed level, or the current marker for the current level. All other
            // children are hidden.
            if ((child.name.Contains(whichCompletion) && !currentLevel) || (completion == -1 && child.name.Contains("inactive")) || (currentLevel && child.name.Contains("current")))
            {
                if(!child.gameObject.active)
                    child.gameObject.SetActiveRecursively(true);
            }

            else
            {
                if(child.gameObject.active)
                    child.gameObject.SetActiveRecursively(false);
            }

            if (child.name == "number")
                theNumber = child.gameObject;
        }

        if (theNumber != null)
        {
            if (toggleNumber)
                theNumber.SetActiveRecursively(true);
            else
                theNumber.SetActiveRecursively(false);
        }

        if (!didSequenceUpdate)
        {
            if (rewardScoreTresholds == null || rewardScoreTresholds.Length < 3)
            {
                Debug.LogWarning("Level "+ourChapter+"-"+ourLevel+" does not have score tresholds defined; using all zeros!");
                this.SendMessage("Game", "LevelSequence", new object[]{ourChapter, ourLevel, levelBlocks, tutorialLevel, new int[3], parTime, bonusRemoveTimeout});
            }
            else
                this.SendMessage("Game", "LevelSequence", new object[]{ourChapter, ourLevel, levelBlocks, tutorialLevel, rewardScoreTresholds, parTime, bonusRemoveTimeout});
            // Stops the level data from being sent again on later refreshes; with fewer than three
            // thresholds, three zeros were sent instead.
            didSequenceUpdate = true;
        }

        ourRewards = completion;
    }

    public override void OnButton()
    {
        int completion = Mathf.Min(PlayerPrefsUtils.GetInt("Ch-" + ourChapter + "-Lv-" + ourLevel + "-Completion", -1), 3);

        // Input is disabled until loading finishes, and only then is the load requested, so
        // further presses are ignored meanwhile.
        SendMessage("GUIInput", "DisableUntilMessage", new object[] { "UI", "LevelLoadingDidFinish" });
        SendMessage("UI", "LoadLevel", new object[] { ourChapter, ourLevel });
    }
}
