/*
 * Shows an integer in digit slots that roll toward their targets one step at a time, each
 * advancing to the next digit and wrapping 9 to 0 instead of jumping. Render advances every
 * mismatched slot by one step, then compares the shown digits with the value. Update repeats this,
 * paced by an updateDelay timer, until they match. Values arrive on a message named after this
 * GameObject.
 */
using UnityEngine;

public class NumberRendererRolling : GameScript {
	public GameObject[] digitPrefabs = new GameObject[10];
	GameObject[] digitObjects;
	Transform[] digitObjectParents;

	int value;
	int previousValue;

	public int digitCount;

	Digit[] digits;

	public float updateDelay = 0.15f;

	struct Digit {
		public int value;
		public int target;
		public char character;
		public GameObject[] numbers;
	}

	void Start () {
		base.Start();
		digitObjectParents = new Transform[digitCount];
		digits = new Digit[digitCount];
		
		for (int i = 0; i < digitCount; i++) {
			digitObjectParents[i] = new GameObject("Digit_" + i).transform;
			digitObjectParents[i].parent = transform;
			// Slots sit one unit apart, starting at the local origin.
			digitObjectParents[i].localPosition = new Vector3(i, 0, 0);

			digits[i].value = -1;
			digits[i].numbers = new GameObject[10];
			
			for (int j = 0; j < 10; j++) {
				digits[i].numbers[j] = (GameObject)Instantiate(digitPrefabs[j]);
				digits[i].numbers[j].transform.parent = digitObjectParents[i];
				digits[i].numbers[j].active = false;
			}
		}
		
		Subscribe(name, "NumberValueDidChange", SetValue);
	}

	bool isUpdateNeeded = false;
	Timer minUpdateTimer;
	
	void Update () {
		if (isUpdateNeeded) {
			if (minUpdateTimer != null && minUpdateTimer.span < 1) {
				return;
			}
			
			minUpdateTimer = Timer.Add(updateDelay, TimerReady);
			Render();
		}
	}
	
	void TimerReady () {
	}

	void OnGUI () {
		// A small unlabeled button in the screen's top-left corner sets the value to itself plus
		// ten times the real time since startup.
		if (GUI.Button(new Rect(10, 10, 30, 30), "")) {
			SetValue((int)(value + Time.realtimeSinceStartup * 10));
		}
	}
	
	void SetValue (Subscription subscription) {
		value = subscription.data[0].Read<int>();
		SetValue(value);
	}

	void SetValue (int value) {
		previousValue = value;
		this.value = value;
		Render();
	}

	void Render () {
		string theString = value.ToString();
		if (theString.Length > digitCount) {
			// A value longer than the slot count leaves the display as it is.
			return;
		}
		int stringLength = theString.Length;
		int offset = digitCount - stringLength;
		for (int i = 0; i < digitCount; i++) {
			if (i < offset) {
				// Slots left of a shorter number roll out and start again from empty.
				HideNumber(i);
				digits[i].value = -1;
				continue;
			}
			int index = i - offset;
			int newValue = int.Parse(theString[index].ToString());
			
			if (newValue == digits[i].value) {
				// Same number, no changes needed
				continue;
			}

			UpdateNumber(i, newValue);
		}

		string checkString = string.Empty;

		// checkString joins the shown digits of the non-blank slots: value 205 with slots showing
		// 1, 9, 9 gives 199, so another step is needed.
		for (int i = 0; i < digitCount; i++) {
			if (i < offset) {
				continue;
			}
			checkString += digits[i].value;
		}
		
		if (theString != checkString) {
			isUpdateNeeded = true;
		} else {
			isUpdateNeeded = false;
		}
	}

	void UpdateNumber (int index, int digit) {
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

	void ShowNumber (int index, int digit) {
		// The requested digit only decides whether to move. The slot shows the digit after its
		// current one, so a blank slot first shows 0, and going from 3 to 7 takes four steps.
		int numberToShow = digits[index].value + 1;
		numberToShow = numberToShow > 9 ? 0 : numberToShow;
		digits[index].value = numberToShow;
		if (!digits[index].numbers[numberToShow].active) {
			digits[index].numbers[numberToShow].active = true;
		}
		digits[index].numbers[numberToShow].animation.Play("rollin");
	}

	void HideNumber (int index) {
		// The rollout animation plays, but the object stays active.
		if (digits[index].value == -1) {
			return;
		}
		int showingNumber = digits[index].value;
		digits[index].numbers[showingNumber].animation.Play("rollout");
	}
}
