/*
 * Shows the active or inactive shield icon from the player's shield flag. The other icon is hidden
 * by moving it 1000 units up rather than deactivating it.
 */
using UnityEngine;

public class GUIShieldIndicator : GameScript
{
    Transform shieldActive, shieldInactive;

    //-----------------------------------------

    void Start()
    {
        base.Start();
        foreach (Transform child in transform)
        {
            // inactive is tested first because that name also contains active.
            if(child.name.Contains("inactive"))
                shieldInactive = child;
            else if(child.name.Contains("active"))
                shieldActive = child;
        }
        // Both icons start hidden until the first Update, and a child of each kind must exist.
        shieldActive.localPosition = new Vector3(0f, 1000f);
        shieldInactive.localPosition = new Vector3(0f, 1000f);
    }

    //-----------------------------------------

    void Update()
    {
        bool state = BlackBoard.Read<bool>("Player", "ShieldActive");
        if (state)
        {
            shieldActive.localPosition = new Vector3(0f, 0f);
            shieldInactive.localPosition = new Vector3(0f, 1000f);
        }
        else
        {
            shieldActive.localPosition = new Vector3(0f, 1000f);
            shieldInactive.localPosition = new Vector3(0f, 0f);
        }
    }
}
