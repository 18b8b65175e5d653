/*
 * Crossfades the level-select background between textures to follow the swipe position. Each frame
 * Update reads the swipe position from the blackboard and picks which pair of textures fills the
 * shader's two slots. It then passes the remaining fraction to the shader as _Crossfade. When the
 * static flag is set, Update does nothing. The blend is then eased toward the newly chosen screen
 * by a timer that the screen-change message starts.
 */
using UnityEngine;

public class GUILevelSelectBackgroundCrossfade : GameScript
{
    private static bool isStartedWithMessage = false;
    private Material material;
    private Timer timerCrossfade;

    public Texture[] backgroundTextures;
    private float crossfadeTime = 10.0f;

    private float crossfade;
    private int currentScreen;

    // 0 -> offset0, 1 -> offset1
    private int textureSetOffset;

    private float velocity;

    private void Start()
    {
        base.Start();

        material = renderer.material;

        if (GUILevelSelectBackgroundCrossfade.isStartedWithMessage)
            Subscribe("UI", "SwipeScreenDidChange", SwipeScreenDidChange);

        textureSetOffset = 0;
    }

    //-----------------------------------------

    private void Update()
    {
        if (GUILevelSelectBackgroundCrossfade.isStartedWithMessage)
            return;

        crossfade = BlackBoard.Read<float>("UI", "SwipeScreenPosition");
        // Negated to put the value on the same scale as the screen indices it is compared with.
        crossfade = -crossfade;

        // updating interval textures
        if (crossfade > 1.0f)
        {
            // Textures are reassigned only when the pair changes, so the material keeps its own
            // textures until the first switch. Example: a position of -1.4 gives 1.4, which
            // selects textures 1 and 2 with a blend of 0.4.
            if (textureSetOffset != 1)
            {
                material.SetTexture("_MainTex", backgroundTextures[1]);
                material.SetTexture("_MainTex2", backgroundTextures[2]);
            }

            crossfade -= 1.0f;
            textureSetOffset = 1;
        }
        else
        {
            if (textureSetOffset != 0)
            {
                material.SetTexture("_MainTex", backgroundTextures[0]);
                material.SetTexture("_MainTex2", backgroundTextures[1]);
            }

            textureSetOffset = 0;
        }

        material.SetFloat("_Crossfade", crossfade);
    }

    //-----------------------------------------

    private void SwipeScreenDidChange(Subscription subscription)
    {
        currentScreen = subscription.data[0].Read<int>();

        if (timerCrossfade == null)
            timerCrossfade = Timer.Add(0, TimedCrossfade, true);
    }

    //-----------------------------------------

    private void TimedCrossfade()
    {
        crossfade = Mathf.SmoothDamp(
            crossfade,
            currentScreen,
            ref velocity,
            Time.deltaTime * crossfadeTime
        );

        material.SetFloat("_Crossfade", crossfade);
        // The timer is removed only once the blend equals currentScreen exactly, and clearing it
        // lets the next screen change start a new one.
        if (crossfade == currentScreen)
        {
            timerCrossfade.Remove();
            timerCrossfade = null;
        }
    }
}
