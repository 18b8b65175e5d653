/*
 * Steps a fire sprite through UVSpriteAnimator frames, moving the row index forward every fourth
 * frame and wrapping it after row 3.
 */
using UnityEngine;

public class ButtonFireAnimator : MonoBehaviour {
	
	public Transform fireTransform;
	public UVSpriteAnimator uvAnimator;
	
	int frame = 0;
	int vert = 0;
	
	public float updateFreq = 0.1f;
	
	void UpdateFrame(){
		
		frame++;
		if ( frame % 4 == 0){
		
		vert++;
		if (vert == 4){
			vert = 0;
		}
			uvAnimator.SetVerticalIndex(vert);
		}
		
		uvAnimator.SetFrame(frame);
		
		updateFreq = 0.15f;
	}
	
	// Use this for initialization
	void Start () {
	}
	
	
	
}
