using UnityEngine;

/// <summary>
/// Each Bada/Bum cue closes the current dialogue and opens the next one in numbered order.
/// </summary>
public class Joker : GameScript {

    /// <summary>
    /// Starts at -1 so the first cue activates Dialog_0. That first cue also deactivates
    /// "Dialog_-1".
    /// </summary>
    private int dialogIndex = -1;

    private void Start() {
        // Script init
        base.Start();

        // Subscribe
        Subscribe("Bada", "Bum", Tsih);
    }    

    private void Tsih() {

        // Deactivate other dialogue
        SendMessage("Dialog_" + dialogIndex, "Deactivate");

        // Start new dialoge
        dialogIndex++;
        SendMessage("Dialog_" + dialogIndex, "Activate");
    }
}
