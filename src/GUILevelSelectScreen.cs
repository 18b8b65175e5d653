/*
 * Shows the selected world's total reward count and the rank it earns, updated on a refresh
 * message or a screen change. The total is summed recursively from GUILoadLevelButton components
 * under that world's transform. The rank is the last table entry whose limit the total reaches.
 */
using UnityEngine;

public class GUILevelSelectScreen : GameScript
{

    [System.Serializable]
    public class Rank
    {
        public int limit;
        public string rank;
    }

    public GUIText totalRewardText;
    public GUIText rankText;
    public Transform[] levelTransforms;
    public Rank[] ranksTable;

    void Start()
    {
        base.Start();
        Subscribe("GUI", "LevelSelectRefresh", Refresh);

        Subscribe("UI", "SwipeScreenDidChange", Refresh);

        if (totalRewardText == null)
            Debug.LogError("Level select screen cannot find total reward text!");
        if (rankText == null)
            Debug.LogError("Level select screen cannot find rank text!");
    }

    void OnEnable()
    {
        base.OnEnable();
    }

    int rewardCountInChildren(Transform trans)
    {
        int ret = 0;
        foreach(Transform child in trans)
        {
            GUILoadLevelButton glb = child.GetComponent<GUILoadLevelButton>();
            if(glb != null)
            {
                // Unplayed levels report -1 and are skipped, and so are zeros.
                if(glb.ourRewards > 0)
                    ret += glb.ourRewards;
            }
            if (child.childCount > 0)
                ret += rewardCountInChildren(child);
        }
        return ret;
    }

    void Refresh()
    {
        int rewardTotal = 0;
        int theWorldIndex = BlackBoard.Read<int>("Game", "SelectedWorldIndex");
        rewardTotal = rewardCountInChildren(levelTransforms[theWorldIndex]);

        totalRewardText.text = "^ "+rewardTotal;

        // Set rank
        string newRank = "NO RANK";

        // The last matching entry wins: with ascending limits 0, 10, 20, a total of 15 gives the
        // second rank. A total below every limit keeps NO RANK.
        for (int i = 0; i < ranksTable.Length; ++i)
        {
            if (ranksTable[i].limit <= rewardTotal)
                newRank = ranksTable[i].rank;
        }

        rankText.text = newRank;
    }
}
