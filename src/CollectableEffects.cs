/*
 * Plays flash and shockwave effects at the player's position when the player reports a collection.
 * Start caches both animation transforms and subscribes to Player/DidCollect. For each handled
 * collection, the handler moves this object to the player, activates an effect object and plays
 * it, then schedules a Timer callback that deactivates the object after its clip length.
 */
using UnityEngine;

public class CollectableEffects : GameScript
{
    public Animation flashAnimation;
    public Animation shockwaveAnimation;

    private Transform flashTransform;
    private Transform shockwaveTransform;

//---------------------------------------------------------
    private void Start()
    {
        base.Start();

        this.flashTransform = this.flashAnimation.transform;
        this.shockwaveTransform = this.shockwaveAnimation.transform;

        this.Subscribe("Player", "DidCollect", this.PlayCollectionAnimation);
    }

    private void PlayCollectionAnimation(Subscription subscription)
    {
        // Data index 1 picks the animation and index 2 the collectable type; index 0 is not read
        // here.
        string animation = subscription.data[1].Read<string>();
        string type = subscription.data[2].Read<string>();

        // disable effects for coins, too messy right now
        if (type == "Coin")
        {
            return;
        }

        Vector3 position = BlackBoard.Read<Vector3>("Player", "Position");
        transform.position = position;

        if (animation == "Generic")
        {
            this.flashTransform.active = true;
            this.flashAnimation.Play();
            // The delay is the length of the flash clip, so the object is hidden when that clip's
            // time has passed.
            Timer.Add(this.flashAnimation["flash"].length, DisableFlash);
        }

        if (animation == "Generic")
        {
            this.shockwaveTransform.active = true;
            this.shockwaveAnimation.Play();
            Timer.Add(this.shockwaveAnimation["shockwave"].length, DisableShockwave);
        }
    }

    private void DisableFlash()
    {
        this.flashTransform.active = false;
    }

    private void DisableShockwave()
    {
        this.shockwaveTransform.active = false;
    }
}
