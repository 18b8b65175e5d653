using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Aggro implementation that decays over time.
/// Requires Time
/// </summary>
[AddComponentMenu("PlayfieldComponents/Aggro/DecayAggro")]
public class DecayAggro : AggroBase
{
	void Start()
	{
		base.Start();
	}
	
	void Update()
	{
		// Loses one aggro point per second, with no lower bound.
		aggroController.AddAggro(-Time.deltaTime);
	}
}

/// <summary>
/// Aggro implementation that shares aggro with group members
/// </summary>
[AddComponentMenu("PlayfieldComponents/Aggro/GroupAggro")]
public class GroupAggro : AggroBase
{
	public List<string> groupMembers;

	void Start()
	{
		base.Start();

		Subscribe("Aggro", "DidGainAggro", AggroDealt);
	}

	void AggroDealt(Subscription subscription)
	{
		if(groupMembers == null || groupMembers.Count == 0)
		{
			return;
		}
		
		// data[0] is the sender's name, as broadcast by RangeAggro.
		string sender = subscription.data[0].Read<string>();
		if(!groupMembers.Contains(sender))
		{
			return;	
		}

		float aggro = BlackBoard.Read<float>(sender, "Aggro");
		// Copies a group member's published total, and only when it raises our own.
		if(aggroController.GetAggro() < aggro)
		{
			aggroController.SetAggro(aggro);
		}
	}
}

/// <summary>
/// Aggro implementation that gains aggro during proximity to a target
/// </summary>
[AddComponentMenu("PlayfieldComponents/Aggro/RangeAggro")]
public class RangeAggro : AggroBase
{
    public float range;

    public string aggroDomain = "Player";

    void Start()
    {
        base.Start();
    }

	void Update()
	{
		Vector3 aggroPosition = BlackBoard.Read<Vector3>(aggroDomain, "Position");
		float distance = Vector3.Distance(ourTransform.position, aggroPosition);

		if(distance < range)
		{
			// Closer targets give more: with range 5 at distance 2, that is 3 aggro per second.
			float aggroGained = (range - distance) * Time.deltaTime;
			aggroController.AddAggro(aggroGained);
			// Sends the name and this frame's gain, which subscribers read as data[0] and data[1].
			SendMessage("Aggro", "DidGainAggro", name, aggroGained);
		}
	}
}

/// <summary>
/// Aggro implementation that gains aggro from nearby creatures that gain aggro
/// </summary>
[AddComponentMenu("PlayfieldComponents/Aggro/SocialAggro")]
public class SocialAggro : AggroBase
{
	public float range;

	void Start()
	{
		base.Start();
		Subscribe("Aggro", "DidGainAggro", AggroDealt);
	}

	void AggroDealt(Subscription subscription)
	{
		string sender = subscription.data[0].Read<string>();
		// Our own gain is already counted by the component that broadcast it.
		if(sender == name)
		{
			return;
		}
		Vector3 senderPosition = BlackBoard.Read<Vector3>(sender, "Position");

		float distance = Vector3.Distance(ourTransform.position, senderPosition);
		if(distance < range)
		{
			// Adds the neighbour's per-frame gain rather than its total.
			float aggro = subscription.data[1].Read<float>();
			aggroController.AddAggro(aggro);
		}
	}	
}
