using UnityEngine;

/// <summary>
/// Shop button that buys purchaseTargetPrefab for price coins.
/// </summary>
public class GUIShopBuyItemButton : GUIButton
{
    public GameObject purchaseTargetPrefab;
    public int price = 0;

    void Start()
    {
        base.Start();
    }

    public override void OnButton()
    {
        // The checkpoint shop's rule: the price must be strictly below the player's coins.
        if (price < BlackBoard.Read<int>("Player", "Coins"))
        {
            SendMessage("Player", "DidBuyItem", price, CheckpointShopController.ShopPurchaseType.BasicItem, purchaseTargetPrefab.name);
        }
    }
}
