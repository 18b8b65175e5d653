/*
 * Passes the player's score on to number displays listening under this object's name, and starts
 * them at 0.
 */
using UnityEngine;
using System.Collections;

public class GUIScoreIndicator : GameScript
{
    private int score;

    //-----------------------------------------

    IEnumerator Start()
    {
        base.Start();

        Subscribe("Player", "ScoreDidChange", ScoreDidChange);

        Subscribe(name, "Debug", Debug);

        // Waiting a frame lets listeners that subscribe in their own Start register before the
        // first 0 is sent.
        yield return null;

        this.SendMessage(name, "NumberValueDidChange", new object[] { 0 });
    }

    //-----------------------------------------

    void Debug()
    {
        // Sends the fixed value 123456 when a Debug message arrives under this name.
        this.SendMessage(name, "NumberValueDidChange", new object[] { 123456 });
    }

    //-----------------------------------------

    private void ScoreDidChange(Subscription subscription)
    {
        int score = subscription.data[0].Read<int>();

        this.SendMessage(name, "NumberValueDidChange", new object[] { score });
    }
}
