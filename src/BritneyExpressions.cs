/*
 * Animates the character's face through two ShaderUVSpriteAnimator sprites, a snout and a pupils
 * sheet. Before the initial rope throw the pupils look straight up. After it, each Update points
 * them at the nearest lethal object, which UpdateTargets caches every 0.5 s, and shows Scared
 * within scareDistance or Normal otherwise, unless a collect made the face Excited for excitedTime
 * seconds. Blinking runs on its own timer, and SetSnout holds back snout changes while the eyes
 * are shut.
 */
using UnityEngine;

/**
 * This class defines the character expressions
 */
public class BritneyExpressions : MonoBehaviour {
	
	public enum EyeDirection{
		Neutral = 0,
		Left,
		DownLeft,
		Down,
		DownRight,
		Right,
		UpRight,
		Up,
		UpLeft,
		None
	}
	
	public enum SnoutType{
		Normal = 0,
		EyesClosed,
		Excited,
		Scared	
	}
	
	public Transform pupilsTransform;
	ShaderUVSpriteAnimator pupilsAnimator;
	
	public Transform snoutTransform;
	ShaderUVSpriteAnimator snoutAnimator;
	
	public float scareDistance = 4f;
	public float excitedTime = 4f;

	bool isBlinking = false;
	float blinkTimer = 0f;
	
	float excitedTimer = 0f;
	
	SnoutType currentSnout;
	SnoutType blinkStoredSnout;
	
	string[] lethalObjectCache;
	float lethal_distance = float.PositiveInfinity;
	Vector3 lethal_position = Vector3.zero * float.PositiveInfinity;
	
	bool initialRopeThrown = false;
	
	int test;
	
	/// <summary>
	/// Merges a horizontal part (Neutral, Left or Right) with a vertical part (Neutral, Up or
	/// Down). When both are set, any vertical value other than Up counts as Down, so Left plus Down
	/// gives DownLeft.
	/// </summary>
	EyeDirection CombineDirections(EyeDirection hor, EyeDirection ver){
		EyeDirection outDir = EyeDirection.None;
		
		if ( hor == EyeDirection.Neutral && ver == EyeDirection.Neutral){
			return EyeDirection.Neutral;
		}
		
		//take one direction only
		if (hor == EyeDirection.Neutral){
			return ver;
		}
		
		if (ver == EyeDirection.Neutral){
			return hor;
		}
		
		//both directions count
		switch (hor){
			case EyeDirection.Left:
				outDir = ver == EyeDirection.Up ? EyeDirection.UpLeft : EyeDirection.DownLeft;
				break;
			case EyeDirection.Right:
				outDir = ver == EyeDirection.Up ? EyeDirection.UpRight : EyeDirection.DownRight;
				break;
			
		}
		
		
		
		return outDir;
		
	}
	
	EyeDirection EyeDirectionForVector(Vector3 in_dir){
		EyeDirection outVert, outHor;
		EyeDirection outDir = EyeDirection.Neutral;
		
		Vector2 dir = in_dir.normalized;
		
		//early out if we didn't get a real direction
		if (dir == Vector2.zero) {
			return EyeDirection.Neutral;
		}
		
		float dot = Vector2.Dot(Vector2.up, dir);
		
		//calculate vertical direction
		if (Mathf.Abs(dot) < 0.25f){
			outVert = EyeDirection.Neutral;
		} else if (dot > 0) {
			outVert = EyeDirection.Up;
		} else {
			outVert = EyeDirection.Down;
		}
		
		//calculate horizontal direction
		dot = Vector2.Dot(Vector2.right, dir);
		
		if (Mathf.Abs(dot) < 0.25f){
			outHor = EyeDirection.Neutral;
		} else if (dot > 0) {
			outHor = EyeDirection.Right;
		} else {
			outHor = EyeDirection.Left;
		}
		
		outDir = CombineDirections(outHor, outVert);
		
		return outDir;
	}
	
	void SetSnout(SnoutType newsnout){
		// During a blink the requested snout is only stored, and Blink applies it when the eyes
		// open.
		if ( isBlinking ) {
			blinkStoredSnout = newsnout;
		} else {
			snoutAnimator.SetFrame( (int) newsnout );
			// The pupil row follows the snout: Normal and EyesClosed use row 0, Excited row 1 and
			// Scared row 2.
			if ( (int) newsnout > 0 ){
				pupilsAnimator.SetVerticalIndex((int)newsnout - 1);
			} else {
				pupilsAnimator.SetVerticalIndex(0);
			}
			currentSnout = newsnout;
		}
	}
	
	//look to direction
	void LookToDirection(Vector3 dir){
		if (currentSnout == SnoutType.EyesClosed) {
			pupilsAnimator.SetFrame( (int) EyeDirection.None);
			return;
		}
		
		// dir is a world position, and the pupils point along the vector from the player to it.
		int dirIndex = (int) EyeDirectionForVector ( dir - BlackBoard.Read<Vector3>("Player", "Position"));
		
		if ( dirIndex > (int)EyeDirection.UpLeft) {
			dirIndex = (int) EyeDirection.Neutral;
		}
		
		pupilsAnimator.SetFrame( dirIndex );
		
	}
	
	void Blink(){
		if (isBlinking){
			
			// isBlinking is cleared before SetSnout so that the stored snout is applied rather
			// than stored again.
			isBlinking = false;
			SetSnout(blinkStoredSnout);
			blinkTimer = Time.time + Random.Range(6.0f, 12.5f);
		
		} else {
			
			// SetSnout runs before isBlinking is set, so EyesClosed is shown rather than stored. A
			// Scared face skips closing and leaves blinkTimer as it is, so the next Update ends
			// the blink at once.
			if (currentSnout != SnoutType.Scared) {
				blinkStoredSnout = currentSnout;
				SetSnout(SnoutType.EyesClosed);
				blinkTimer = Time.time + 0.15f;
			}
			
			isBlinking = true; 
		}
		
	}
	
	/*Fire targeting routine
	*GetNearestLethalPosition - return the position of the nearest lethal object
	*
	* @param distance the distance to the nearest lethal object, outputs infinity when no items are found
	*
	*/
	Vector3 GetNearestLethalPosition( out float distance ){
		
		
		
		// With no lethal boards this returns Vector3.zero and a distance of infinity; on equal
		// distances the first board found wins.
		string[] lethalObjects = BlackBoard.GetAllBoardsContaining("IsLethal");
		
		Vector3 outPosition = Vector3.zero;
		
		Vector3 playerPosition = BlackBoard.Read<Vector3>("Player", "Position");
		
		float distanceToObject = float.PositiveInfinity;
		
		foreach (string boardName in lethalObjects){
			Vector3 objectPosition = BlackBoard.Read<Vector3>(boardName, "Position");
			float localDistance = Vector3.Distance(playerPosition, objectPosition);
			
			if (localDistance < distanceToObject){
				outPosition = objectPosition;
				distanceToObject = localDistance;
			}
		}
		
		distance = distanceToObject;
		return outPosition;
	}
	
	/***
	 * Subscription delegate. Called when the player has grabbed an item.
	 * Shows the excited snout for a while.
	 */
	void PlayerDidCollect(){
		excitedTimer = excitedTime;
		SetSnout(SnoutType.Excited);
		
	}
	
	void InitialRope() {
		initialRopeThrown = true;
	}
	
	void Start () {
		pupilsAnimator = new ShaderUVSpriteAnimator(pupilsTransform);
		snoutAnimator = new ShaderUVSpriteAnimator(snoutTransform);
		
		currentSnout = SnoutType.Normal;;
		
		SetSnout(SnoutType.Normal);
		
		isBlinking = false;
		blinkTimer = Time.time + Random.Range(0f, 2.0f);
		excitedTimer = float.NegativeInfinity;
		
		Dispatcher.Subscribe("Player", "DidCollect", new Callback(PlayerDidCollect));
		
		Dispatcher.Subscribe("Player", "DidThrowInitialRope", new Callback(InitialRope));
		
		Timer.Add(0.5f, new Callback(UpdateTargets), true);
		
	}
	
	
	void Update () {
		excitedTimer -= Time.deltaTime;
		
		if (!initialRopeThrown) {
			// Player position plus up, minus the player position again inside LookToDirection, is
			// straight up, so the pupils look Up.
			LookToDirection(BlackBoard.Read<Vector3>("Player", "Position") + Vector3.up);
		} else {
			if ( lethal_distance < float.PositiveInfinity ) {
				LookToDirection(lethal_position);
			}
		
			if (excitedTimer < 0f) {
				if ( lethal_distance < scareDistance ) {
					SetSnout(SnoutType.Scared);
				} else {
					SetSnout(SnoutType.Normal);
				}
			}
		}
		
		if (Time.time > blinkTimer){
			Blink();
		}
		
	}
	
	void UpdateTargets () {
		// Skips the refresh during the first 10 frames or while the smoothed frame time is above
		// 0.05 s, keeping the previous target and distance.
		if (Time.frameCount < 10 || Time.smoothDeltaTime > 0.05f){
			return;
		}
		
		lethal_position = GetNearestLethalPosition (out lethal_distance);
	}
}
