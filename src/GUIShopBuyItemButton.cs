using UnityEngine;

/// <summary>
/// Shop button whose press does nothing yet.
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
        
    }
}
