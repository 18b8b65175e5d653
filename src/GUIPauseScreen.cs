/*
 * Spins the pause-screen background and shows the current world's name. The rotation is timed with
 * real time, so it keeps moving while the game is paused. Its speed eases toward a random target.
 */
using UnityEngine;

public class GUIPauseScreen : GameScript
{
	public Transform bgTransform;
	public GUIText worldNameText;

    float bgRotationAngle;
    float bgRotationSpeed = 45f;

    float bgRotationTargetSpeed;
    float bgRotationChangeTime;
    float bgRotationCurrentSpeed;
    float previousTime;

    Timer rerandomizeTimer;

    //-----------------------------------------

    void Start()
    {
		base.Start();
		previousTime = Time.realtimeSinceStartup;

		Rerandomize();
    }

    //-----------------------------------------

    void Rerandomize()
    {
        float nextRerandom = Random.Range(6f, 12f);
        bgRotationTargetSpeed = Random.Range(-120f, 120f);
        // Targets between -20 and 20 become 45, so the background never settles into a near
        // standstill.
        if (bgRotationTargetSpeed > -20f && bgRotationTargetSpeed < 20f)
            bgRotationTargetSpeed = 45f;
        bgRotationChangeTime = Random.Range(2f, 5f);
    }

    //-----------------------------------------

    void Update()
    {
        float thisTime = Time.realtimeSinceStartup;
		float delta = thisTime - previousTime;

		bgTransform.rotation *= Quaternion.AngleAxis(bgRotationSpeed * delta, Vector3.up);
	    bgRotationAngle += bgRotationSpeed * Time.deltaTime;

		previousTime = Time.realtimeSinceStartup;
		// The real-time delta is passed as SmoothDamp's deltaTime, so the speed still changes over
		// bgRotationChangeTime seconds when game time is stopped.
		bgRotationSpeed = Mathf.SmoothDamp(bgRotationSpeed, bgRotationTargetSpeed, ref bgRotationCurrentSpeed, bgRotationChangeTime, Mathf.Infinity, delta);
		{
			string[] worldNames = new string[] {"grim graveyard", "forbidden forest"};
	        int chapter = BlackBoard.Read<int>("Game", "Chapter");
			// Chapter 1 maps to the first name, so the chapter must be 1 or 2.
			worldNameText.text = worldNames[chapter-1];
		}
    }
}
