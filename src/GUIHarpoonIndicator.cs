/*
 * Shows one slot per harpoon child: a slot shows its active marker while the blackboard
 * HarpoonCount covers it, and its inactive marker otherwise. Slots are spaced 1.2 units apart in
 * x.
 */
using UnityEngine;

public class GUIHarpoonIndicator : GameScript {

	int harpoons;
	
	System.Collections.Generic.List<Transform> harpoonsActive = new System.Collections.Generic.List<Transform>();
	System.Collections.Generic.List<Transform> harpoonsInactive = new System.Collections.Generic.List<Transform>();
	
	void Start()
	{
		base.Start();
		foreach(Transform t in transform)
		{
			if(t.name.Contains("inactive"))
			{
				harpoonsInactive.Add(t);
			}
			else if(t.name.Contains("active"))
			{
				harpoonsActive.Add(t);
			}
		}
		
		// Active and inactive markers are paired by their child order, so each active child needs
		// an inactive partner at the same index.
		harpoons = harpoonsActive.Count;
		
		for(int i = 0; i < harpoons; i++)
		{
			harpoonsActive[i].localPosition = new Vector3(i * 1.2f, 1000, 0);
			harpoonsInactive[i].localPosition = new Vector3(i * 1.2f, 1000, 0);
		}
	}
	
	void Update()
	{
		int harpoonCount = BlackBoard.Read<int>("Player", "HarpoonCount");
		for(int i = 0; i < harpoons; i++)
		{
			// Slot i is filled when i + 1 ≤ count. Example: count 2 with 3 slots fills slots 0 and
			// 1 and leaves slot 2 empty.
			if(i + 1 > harpoonCount)
			{
				harpoonsActive[i].localPosition = new Vector3(i * 1.2f, 1000, 0);
				harpoonsInactive[i].localPosition = new Vector3(i * 1.2f, 0, 0);
			}
			else
			{
				harpoonsActive[i].localPosition = new Vector3(i * 1.2f, 0, 0);
				harpoonsInactive[i].localPosition = new Vector3(i * 1.2f, 1000, 0);
			}
		}
	}
}
