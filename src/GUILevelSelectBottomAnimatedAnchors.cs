/*
 * Lowers the current level-select screen's bottom anchor as the player swipes away from it, then
 * bounces the anchors into place once the swipe settles. Update eases that screen's entry in
 * childs down by 10 units per screen of distance. A screen change starts a polling timer. The
 * tween runs once the swipe is within 0.3 screens of the new screen, or when the touch ends. It
 * moves child transforms named with the screen number to y 0 and all others to -6.
 * isPlayingAnimation then pauses Update for one second so it does not fight the tween.
 */
using UnityEngine;

public class GUILevelSelectBottomAnimatedAnchors : GameScript
{
    private int currentScreen;
    public Transform[] childs;

    private bool isPlayingAnimation;
    private float velocity;
    private Timer timerAnimation;

    //-----------------------------------------

    private void Start()
    {
        base.Start();

        Subscribe("UI", "SwipeScreenDidChange", SwipeScreenDidChange);

        Subscribe("GUI", "TouchDidEnd", TouchDidEnd);
    }

    //-----------------------------------------

    private void Update()
    {
        if (isPlayingAnimation)
            return;

        float screenDistance = BlackBoard.Read<float>("UI", "SwipeScreenPosition");
        screenDistance = -screenDistance;

        screenDistance = Mathf.Abs(screenDistance - currentScreen);

        // Clamped so that screens past the end of childs reuse the last entry.
        int item = Mathf.Min(currentScreen, childs.Length - 1);
        Vector3 position = childs[item].localPosition;

        // Example: a swipe value of 1.5 on screen 1 is 0.5 screens away, which gives a target y of
        // -5.
        float bottomPosition = screenDistance * -10.0f;
        position.y = Mathf.SmoothDamp(
            position.y,
            bottomPosition,
            ref velocity,
            Time.deltaTime * 10
        );

        childs[item].localPosition = position;
    }

    //-----------------------------------------

    private void SwipeScreenDidChange(Subscription subscription)
    {
        int screen = subscription.data[0].Read<int>();
        if (screen == currentScreen)
            return;

        currentScreen = screen;

        if (timerAnimation == null)
            timerAnimation = Timer.Add(0, TimedAnimation, true);
    }

    //-----------------------------------------

    private void TimedAnimation()
    {
        float screenDistance = BlackBoard.Read<float>("UI", "SwipeScreenPosition");
        screenDistance = -screenDistance;

        // do start animation if swiping movement is "done"
        screenDistance = Mathf.Abs(screenDistance - currentScreen);
        if (screenDistance > 0.3f)
            return;

        StartAnimation();
    }

    //-----------------------------------------

    private void TouchDidEnd()
    {
        // if swipe movement still exists
        if (timerAnimation != null)
            StartAnimation();
    }

    //-----------------------------------------

    private void StartAnimation()
    {
        foreach (Transform child in transform)
        {
            // Matching is by substring, so a child named with 12 also matches screen 1.
            if (child.name.Contains(currentScreen.ToString()))
            {
                iTween.MoveTo(
                    child.gameObject,
                    iTween.Hash("y", 0.0f, "islocal", true, "easetype", "bounce", "time", 0.6f, "ignoretimescale", true)
                );
            }
            else
            {
                iTween.MoveTo(
                    child.gameObject,
                    iTween.Hash("y", -6.0f, "islocal", true, "easetype", "bounce", "time", 0.6f, "ignoretimescale", true)
                );
            }
        }

        isPlayingAnimation = true;

        // The timer is always set here, because StartAnimation runs only from the timer callback
        // or from TouchDidEnd after its null check.
        timerAnimation.Remove();
        timerAnimation = null;

        Timer.Add(1.0f, TimedAnimationDone);
    }

    private void TimedAnimationDone()
    {
        isPlayingAnimation = false;
    }
}
