/*
 * Snaps a horizontally scrolling menu to whole-unit slots: GUI swipes drag it and pick a
 * neighbouring slot, and Update eases it toward nextSpringPosition while no touch or swipe is
 * active. springPosition is the slot it rests on and nextSpringPosition the slot it is heading
 * for; a touch cancels a pending move when the menu already sits on its slot.
 */
using UnityEngine;

public class SwipeMenuController : PlayfieldComponent
{
    public float springPosition;
    public float nextSpringPosition;
    private float swipeStartTime;
    private bool isSwiping;
    private float lastSwipeTime;
    private float positionDistance = 1;

    #region Monobehaviour
    void Start()
    {
        base.Start();

        Subscribe("GUI", "SwipeLeft", Swipe);
        Subscribe("GUI", "SwipeRight", Swipe);
        Subscribe("Input", "Touch", Touch);
        Subscribe("Input", "TouchDidEnd", TouchDidEnd);
    }

    void Update()
    {
        Vector3 currentPosition = transform.position;
        if (isSwiping)
        {
            return;
        }
        if (!isSwiping && nextSpringPosition != springPosition)
        {
            SendMessage("GUI", "UnselectButtons");
        }

        // When settled, the resting slot is the nearest integer to x; for x 2.6 this gives
        // floor(3.1) = 3.
        if (nextSpringPosition == springPosition)
        {
            springPosition = Mathf.FloorToInt(currentPosition.x + positionDistance / 2);
        }

        if (Mathf.Abs(nextSpringPosition - currentPosition.x) < 0.5f)
        {
            springPosition = nextSpringPosition;
        }

        // Eases 20% of the way to the target slot, limited to 1.5 units per second, and pulls y
        // and z toward 0 as well.
        Vector3 targetPosition = Vector3.Slerp(currentPosition, new Vector3(nextSpringPosition, 0, 0), 0.2f);
        targetPosition = Vector3.MoveTowards(currentPosition, targetPosition, Time.deltaTime * 1.5f);

        transform.position = targetPosition;
    }

    #endregion

    private void Touch()
    {
        isSwiping = true;
        if (Time.realtimeSinceStartup - lastSwipeTime > 0.2f)
        {
            if (Mathf.FloorToInt(transform.position.x + positionDistance / 2) == springPosition)
            {
                nextSpringPosition = springPosition;
            }

        }
    }

    private void TouchDidEnd()
    {
        isSwiping = false;
    }

    private void Swipe(Subscription subscription)
    {
        Vector3 currentPosition = transform.position;
        isSwiping = true;
        float swipeDistance = subscription.data[1].Read<Vector2>().x;

        nextSpringPosition = springPosition;

        // A swipe beyond 3 either way picks the neighbouring slot, but only if the menu has not
        // already moved past its slot in that direction.
        if (swipeDistance < -3)
        {
            if (currentPosition.x <= springPosition)
            {
                nextSpringPosition = springPosition - 1;
            }
        }
        else if (swipeDistance > 3)
        {
            if (currentPosition.x >= springPosition)
            {
                nextSpringPosition = springPosition + 1;
            }
        }

        // If the menu has drifted nearer another slot, that slot overrides the choice made above.
        if (Mathf.FloorToInt(currentPosition.x + positionDistance / 2) != springPosition)
        {
            nextSpringPosition = Mathf.FloorToInt(currentPosition.x + positionDistance / 2);
        }

        Vector3 targetPosition = currentPosition;

        float orthographicSize = BlackBoard.Read<float>("GUI", "OrthographicSize");
        // Converts screen units to world units, since the orthographic size is half the view
        // height; for a 768-high screen with size 5 that is 76.8 per unit. Screen.height / 2 is
        // integer division.
        targetPosition.x += swipeDistance / (Screen.height / 2 / orthographicSize);

        // mid-speed animation
        Vector3 newPosition = Vector3.MoveTowards(currentPosition, targetPosition, 0.07f);

        transform.position = newPosition;
        lastSwipeTime = Time.realtimeSinceStartup;

        // A three-element message ends the swipe here.
        if (subscription.data.Length == 3)
        {
            isSwiping = false;
        }
    }
}
