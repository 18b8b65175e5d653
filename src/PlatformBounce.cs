/*
 * Plays the child "bounce" animation whenever something enters this trigger.
 */
using UnityEngine;

public class PlatformBounce : PlayfieldComponent
{
    // Use this for initialization
    void Start()
    {
        base.Start();


        foreach (Transform t in ourTransform)
        {
            if (t.name == "bounce")
            {
                animation = t.animation;
            }
        }
    }

    
    Animation animation;

    void OnTriggerEnter(Collider hit)
    {
        SendMessage("Game", "BouncePlatformTriggered");
        animation.Play();
        if (!hit.rigidbody.isKinematic)
        {
            // Non-kinematic bodies that enter are thrown at 8 units per second, opposite to this
            // platform's right axis.
            hit.rigidbody.velocity = -transform.right * 8f;
        }
    }
}
