using UnityEngine;

public class CheckpointIndicator : PlayfieldComponent {

    private int previousHeight = 0;
    private int checkpointHeight = 100;//meters to next checkpoint, updates every time we reach one

	// Use this for initialization
	void Start () {
        base.Start();
	}

	/// <summary>
	/// Announces a checkpoint each time the player's height climbs to the checkpoint height, one
	/// every 100 meters.
	/// </summary>
	[SubscriptionDocumentation("", "", "Player", "PlayerReachedCheckpoint", "<int> current height")]
	void Update () {
        int currentHeight = (int)BlackBoard.Read<Vector3>("Player", "Position").y;
        // Counts only rises: falling back and climbing again shows nothing new.
        if (currentHeight > previousHeight) {
            previousHeight = currentHeight;
            int metersToGo = checkpointHeight - currentHeight;
            metersToGo = Mathf.Clamp(metersToGo, 0, 999);
            if (metersToGo == 0) {
                checkpointHeight += 100;
                SendMessage("Player", "PlayerReachedCheckpoint", currentHeight);
            }
            SendMessage(name, "NumberValueDidChange", metersToGo);
        }
	}

    private void GetNextCheckpoint() {
        // E.g. 100 becomes 100 + 50 + 20 = 170.
        checkpointHeight += 50 + (int)(checkpointHeight * 0.2f); 
    }
}
