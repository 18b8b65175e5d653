using UnityEngine;
/// <summary>
/// Renders particles for the various states of the rope
/// </summary>
public class RopeParticleRenderer : GameScript
{
    /// <summary>
    /// Particle effect to render when the rope hits concrete
    /// </summary>
    public GameObject concrete;
    /// <summary>
    /// Particle effect to render when the rope hits breakable concrete
    /// </summary>
    public GameObject concreteBreak;
    /// <summary>
    /// Particle effect to render when the rope hits a dusty object
    /// </summary>
    public GameObject dust;
    /// <summary>
    /// Particle effect to render when the rope hits breakable wood
    /// </summary>
    public GameObject woodBreak;
    /// <summary>
    /// Particle effect to render when the rope hits regular wood
    /// </summary>
    public GameObject wood;
    /// <summary>
    /// An instance of the rope feather
    /// </summary>
    public GameObject feather;

    private GameObject featherInstance;
    private Timer featherTimer;

    ///<summary>
    /// Initializes all the particle effects and sets any needed references
    ///</summary>
    void Start()
    {
        base.Start();

        // One feather is created up front and then toggled on and off, not created per bonus.
        featherInstance = (GameObject)Instantiate(feather, Vector3.zero, Quaternion.identity);
        featherInstance.active = false;
        Subscribe("Rope", "RopeThrownTo", new SubscriptionCallback(Instantiate)); 
        Subscribe("Player", "FeatherBonusDidActivate", new SubscriptionCallback(FeatherBonusDidActivate));
        Subscribe("Player", "FeatherBonusDidDeactivate", new Callback(FeatherBonusDidDeactivate));
        Subscribe("ParticleRenderer", "DrawParticle", new SubscriptionCallback(DrawParticle));
    }

    /// <summary>
    /// Display a particle effect on rope hit based on the material type
    /// </summary>
    void Instantiate(Subscription subscription)
    {
        // The target name is the second data item in RopeThrownTo.
        string name = subscription.data[1].Read<string>();
        Vector3 pos = BlackBoard.Read<Vector3>(name, "Position");
        // Material types not listed below spawn no effect.
        PlayfieldObject.MaterialType mat_type = BlackBoard.Read<PlayfieldObject.MaterialType>(name, "MaterialType");
        
        if (mat_type == PlayfieldObject.MaterialType.Concrete)
        {
            Instantiate(concrete, pos, Quaternion.identity);
        }
        else if (mat_type == PlayfieldObject.MaterialType.ConcreteBreak)
        {
            Instantiate(concreteBreak, pos, Quaternion.identity);
        }
        else if (mat_type == PlayfieldObject.MaterialType.Dusty)
        {
            Instantiate(dust, pos, Quaternion.identity);
        }
        else if (mat_type == PlayfieldObject.MaterialType.WoodBreak)
        {
            Instantiate(woodBreak, pos, Quaternion.identity);
        }
        else if (mat_type == PlayfieldObject.MaterialType.Wood)
        {
            Instantiate(wood, pos, Quaternion.identity);
        }
    }

    void DrawParticle(Subscription subscription)
    {
        Vector3 position = subscription.data[0].Read<Vector3>();
        string particleName = subscription.data[1].Read<string>();

        // Most names share the woodBreak prefab; unknown names give null and nothing is spawned.
        GameObject prefab = particleName == "Spark" ? woodBreak :
            particleName == "MetalShard" ? woodBreak :
            particleName == "Firethrower" ? woodBreak :
            particleName == "Steamthrower" ? woodBreak :
            particleName == "IngameGUILiquorice" ? woodBreak :
            particleName == "Dust" ? dust :
            null;

        if (prefab == null)
            return;

        Instantiate(prefab, position, Quaternion.identity);
    }

    void FeatherBonusDidActivate(Subscription subscription)
    {
        Vector3 playerPos = subscription.data[0].Read<Vector3>();
        // A hide still pending from the last deactivation must not hide the new bonus.
        if (featherTimer != null)
        {
            featherTimer.Remove();
        }
        featherInstance.active = true;
        featherInstance.transform.position = playerPos;
    }

    void FeatherBonusDidDeactivate()
    {
        // Hides the feather after a one second delay instead of right away.
        featherTimer = Timer.Add(1f, new Callback(DeactivateFeathers));
    }

    void DeactivateFeathers()
    {
        featherInstance.active = false;
    }
}
