/*
 * Shows an integer as a row of digit slots, each holding ten pre-instantiated digit objects
 * switched on and off with rollin and rollout animations. Values arrive on a message named after
 * this GameObject. Render changes at most one slot per call, scanning from the rightmost. Update
 * keeps calling it, paced by an updateDelay timer, together with UpdatePosition, which tweens the
 * row for the chosen alignment. A Game Reset deactivates the object, and OnEnable clears every
 * slot.
 */
using UnityEngine;

public class NumberRenderer : GameScript {
	public GameObject[] digitPrefabs = new GameObject[10];
	GameObject[] digitObjects;
	Transform[] digitObjectParents;
	
	Vector3 originalPosition;
	
	int value;
	int previousValue;
	
	public int digitCount;
	
	public TextAlignment textAlignment = TextAlignment.Center;
	
	Digit[] digits;
	
	public float updateDelay = 0.15f;
	public bool ignoreTimeScale = false;
	
	/// <summary>
	/// value is the digit shown (-1 for none); active tells whether the slot currently shows one.
	/// </summary>
	struct Digit {
		public bool active;
		public int value;
		public GameObject[] numbers;
	}

	[SubscriptionDocumentation("", "", "", "NumberValueDidChange", new string[] { "<int> value" })]
	void Start () {
		base.Start();
		originalPosition = transform.position;
		digitObjectParents = new Transform[digitCount];
		digits = new Digit[digitCount];
		
		for (int j = 0; j < digitCount; j++) {
			digitObjectParents[j] = new GameObject("Digit_" + j).transform;
			digitObjectParents[j].parent = transform;
			// Right alignment places slots at x = j - (digitCount - 1), so 4 slots run from -3 to
			// 0 and end at the origin; odd slots sit 10 units deeper.
			if (textAlignment == TextAlignment.Right) {
				digitObjectParents[j].localPosition = new Vector3(j - (digitCount - 1), 0, (j % 2) * 10);
			} else {
				digitObjectParents[j].localPosition = new Vector3(j, 0, (j % 2) * 10);
			}
			Vector3 pos = digitObjectParents[j].localPosition;
			// Slots end up 0.875 units apart.
			pos.x *= 0.875f;
			digitObjectParents[j].localPosition = pos;
			digits[j].value = -1;
			digits[j].numbers = new GameObject[10];
			
			for (int k = 0; k < 10; k++) {
				digits[j].numbers[k] = (GameObject)Instantiate(digitPrefabs[k]);
				digits[j].numbers[k].transform.parent = digitObjectParents[j];
				digits[j].numbers[k].layer = LayerMask.NameToLayer("GUI");
				digits[j].numbers[k].active = false;
			}
			
			digitObjectParents[j].localScale = Vector3.one;
		}
		
		// The first Render scan starts from the rightmost slot.
		nextFrameStartingIndex = digitCount - 1;
		UpdatePosition ();
		
		Subscribe(name, "NumberValueDidChange", SetValue);
		Subscribe("Game", "Reset", Reset);
	}
	
	bool isUpdateNeeded = false;
	Timer minUpdateTimer;
	
	void Update () {
		if (!isUpdateNeeded) {
			return;
		}
		// Each render step starts a timer, and the next step waits while that timer's span is
		// below 1.
		if (minUpdateTimer != null && minUpdateTimer.span < 1) {
			return;
		}
		
		minUpdateTimer = Timer.Add(updateDelay, TimerReady);
		Render();
		UpdatePosition();
	}
	
	void OnEnable () {
		base.OnEnable();
		// digits is built in Start, which runs after the first OnEnable.
		if (digits == null) {
			return;
		}
		value = previousValue = 0;
		for (int i = 0; i < digits.Length; i++) {
			digits[i].active = false;
			digits[i].value = -1;
			for (int j = 0; j < digits[i].numbers.Length; j++) {
				digits[i].numbers[j].animation.Play("rollout");
				digits[i].numbers[j].active = false;
			}
		}
	}
	
	void OnDrawGizmos () {
		if (!Application.isPlaying) {
			Gizmos.color = Color.yellow;
			Gizmos.DrawCube(transform.position + Vector3.left * (digitCount / 2f), new Vector3(digitCount, 1, 1));
		}
	}
		
	void SetValue (Subscription subscription) {
		value = subscription.data[0].Read<int>();
		SetValue(value);
	}
	
	void Reset () {
		gameObject.SetActiveRecursively(false);
	}
	
	void TimerReady () {
	}

	void SetValue (int value) {
		previousValue = value;
		this.value = value;
		Render();
	}
	
	int nextFrameStartingIndex = 0;
	
	void Render () {
		string theString = value.ToString();
		// Values too long for the slots are shown as all nines: 1234 in 3 slots becomes 999.
		if (theString.Length > digitCount) {
			theString = "";
			for (int j = 0; j < digitCount; j++) {
				theString += "9";
			}
		}

		int stringLength = theString.Length;
		// offset counts the blank leading slots: 42 in 4 slots gives offset 2, so slots 0 and 1
		// are hidden and slots 2 and 3 show 4 and 2.
		int offset = digitCount - stringLength;
		for (int i = nextFrameStartingIndex; i > -1; i--) {
			if (i < offset) {
				HideNumber(i);
			} else {
				int index = i - offset;
				int newValue = int.Parse(theString[index].ToString());
				if (newValue == digits[i].value) {
					// Same number, no changes needed
					continue;
				}
				// Only the first differing slot changes. Its index is kept, so the next call
				// resumes there, finds that slot matching and continues leftward.
				isUpdateNeeded = true;
				nextFrameStartingIndex = i;
				UpdateNumber(i, newValue);
				return;
			}
		}
		// A full pass with no change makes the next scan start again from the rightmost slot.
		nextFrameStartingIndex = digitCount - 1;
	}
	
	void UpdateNumber (int index, int digit) {
		// A digit of -1 clears a slot that shows one.
		if (digit == -1 && digits[index].value != -1) {
			HideNumber(index);
			return;
		}
		
		if (digit == digits[index].value) {
			return;
		}

		HideNumber(index);
		ShowNumber(index, digit);
	}
	
	float positionOffset = 0;
	float previousPositionOffset = 0;
	
	void UpdatePosition () {
		previousPositionOffset = positionOffset;
		
		string theString = value.ToString();
		if (textAlignment == TextAlignment.Left) {
			// Left alignment shifts the row by the number of blank slots.
			positionOffset = digitCount - theString.Length;
		} else if (textAlignment == TextAlignment.Center) {
			// Centre alignment: 42 in 4 slots gives 4 - (2 / 2 + 0.5) = 2.5, minus the x position
			// recorded at Start.
			positionOffset = theString.Length / 2f + 0.5f;
			positionOffset = digitCount - positionOffset;
			positionOffset -= originalPosition.x;
		} else if (textAlignment == TextAlignment.Right) {
			positionOffset = 0;
		}
		// The half-second tween to x = -offset * 0.675 starts only when the offset changed.
		if (positionOffset != previousPositionOffset) {
			iTween.MoveTo(gameObject, iTween.Hash("x", -positionOffset * 0.675f, "easetype", "easeoutsine", "time", 0.5f, "islocal", true));
		}
	}
	
	void ShowNumber (int index, int digit) {
		digits[index].active = true;
		digits[index].value = digit;
		if (!digits[index].numbers[digit].active) {
			digits[index].numbers[digit].active = true;
		}
		digits[index].numbers[digit].animation.Play("rollin");
	}
	
	void HideNumber (int index) {
		// Hiding leaves digits[index].value unchanged.
		if (!digits[index].active) {
			return;
		}
		digits[index].active = false;
		
		if (digits[index].value == -1) {
			return;
		}
		
		int showingNumber = digits[index].value;
		digits[index].numbers[showingNumber].animation.Play("rollout");
		digits[index].numbers[showingNumber].active = false;
	}
}
