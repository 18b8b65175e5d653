/*
 * Averages the frame rate over updateInterval seconds. Every frame it sends that average,
 * truncated and capped at 99, to "FPS". The value stays 0 until the first interval ends.
 */
using UnityEngine;

/// <summary>
/// Performs the frames-per-second calculation and reports the value to the FPS display.
/// </summary>
public class HUDFPS : GameScript
{
	public  float updateInterval = 0.5F;
	
    private float accum = 0;
    private int frames = 0;
    private float timeleft;
    private string fpsText;
    private float fps;
	
    void Start()
    {
        timeleft = updateInterval;
    }

    void Update()
    {
        timeleft -= Time.deltaTime;
        // Adds timeScale over deltaTime, so a frame of 0.02 seconds at normal scale adds 50.
        accum += Time.timeScale/Time.deltaTime;
        frames++;

        if( timeleft <= 0.0 )
        {
			fps = accum/frames;
	        fpsText = string.Format("{0:F2}",fps);
			
			timeleft = updateInterval;
			accum = 0;
			frames = 0;
		}
		SendMessage("FPS", "NumberValueDidChange", (int)Mathf.Min(fps, 99));
	}
}
