/*
 * Holds a loot table, rolls one prefab from it, instantiates it as a child and bobs this object
 * around the spot where the instance was created. SelectRewardCollectable creates the instance
 * once and subscribes to its collection message; later calls only reset it. PresentReward shows
 * the instance at a given position and ResetReward hides it again. RewardCollected hides it, then
 * destroys or parks this object and announces which. Update animates the bobbing and the glow only
 * while an instance exists.
 */
using UnityEngine;
using System.Collections.Generic;

public class DropList  : MonoBehaviour
{
	[System.Serializable]
	public class LootListEntry
	{
		public LootListEntry(GameObject prefab, float dropChance)
		{
			this.prefab = prefab;
			this.dropChance = dropChance;
		}
		
		public GameObject prefab;
		public float dropChance;
		
	}
	
	/// <summary>
	/// Order matters only through the random pick among qualifying entries; an entry with a null
	/// prefab never qualifies.
	/// </summary>
	public LootListEntry[] dropList;
	public GameObject rewardInstance;
	public GameObject glowPrefab;
	private GameObject glowInstance;
	public bool rewardGlows = true;
	public bool autoDestroyOnRewardCollection;
	public bool presentOnStart;
	public bool allowEmptyDrops;
	
	/// <summary>
	/// Anchor for the bobbing offset, captured when the reward is first instantiated.
	/// </summary>
	private Vector3 awardPosition; 
	/// <summary>
	/// Used as the angular speed inside Sin; SelectRewardCollectable overwrites it with a random
	/// value of 0.5 to 1.5 times RandomUtils.RandomSign(), so the inspector value only applies
	/// while no reward has been created.
	/// </summary>
	public float bobblePeriod = 4.0f;
	private float verticalExtent = 0.1f;
	public	float verticalAdder = 0.1f;
	private float horizontalExtent = 0.1f;
	public	float horizontalAdder = 0.1f;

	// Use this for initialization
	void Start () 
	{
		if (presentOnStart)
		{
			SelectRewardCollectable();
			PresentReward(transform.position);
		}
	}
	
	// Update is called once per frame
	void Update () 
	{
		
		// wobbleitize the awardPrefab while it is shown
		if (rewardInstance != null && rewardInstance.active)
		{
			// Both axes use the same sine, so the object moves along a diagonal: with the defaults
			// the offset on each axis swings between 0 and 0.2 around awardPosition.
			Vector3 pos = awardPosition
				+ Vector3.up*(verticalExtent + verticalAdder * Mathf.Sin(Time.realtimeSinceStartup * bobblePeriod))
				+ Vector3.left*(horizontalExtent + horizontalAdder * Mathf.Sin(Time.realtimeSinceStartup * bobblePeriod));
			
			transform.position = pos;
		}
		
		if (rewardGlows && glowInstance != null)
		{
			// The glow pulses between 0.95 and 1.05 scale and turns 5 degrees per second.
			glowInstance.transform.localScale =  Vector3.one * (1.0f + 0.05f * Mathf.Sin(Time.realtimeSinceStartup*4));
			glowInstance.transform.Rotate(Vector3.up, -5 * Time.deltaTime);
		}
	}
	
	public void ResetReward()
	{
		if(rewardInstance != null)
		{
			rewardInstance.transform.localPosition = Vector3.zero;
			rewardInstance.transform.position = transform.position;
			rewardInstance.SetActiveRecursively(false);
		}
		// Sent even when there is no instance to reset.
		Dispatcher.SendMessage(name, "RewardWasReset");
		
	}
	
	private void RewardCollected(Subscription sub)
	{
		bool hasBeenDestroyed = false;
		ResetReward();
		if (autoDestroyOnRewardCollection)
		{
			Destroy(gameObject);
			hasBeenDestroyed = true;
		}
		else
		{
			// This object is kept alive but moved; Update no longer pulls it back because
			// ResetReward has just deactivated the instance.
			transform.position = new Vector3(9000, 9000, 0);
		}
		
		// The flag tells listeners whether this object is gone.
		Dispatcher.SendMessage(name, "RewardWasCollected", new object[]{hasBeenDestroyed});
	}
	
	public void PresentReward(Vector3 presentPosition)
	{    
		if (rewardInstance != null){
			rewardInstance.transform.localPosition = Vector3.zero;
			rewardInstance.SetActiveRecursively(true);
			// The offset is set in this object's local space, so the instance lands at
			// presentPosition in world space only while this object has no rotation or scale.
			rewardInstance.transform.localPosition = presentPosition - transform.position;
            float rotateFactor = Random.Range(3f,6f) * RandomUtils.RandomSign();
            rewardInstance.transform.localRotation = Quaternion.AngleAxis(rotateFactor, Vector3.forward);
		}
	}
	public GameObject SelectRandomDropWithChance(float chance)
	{
		GameObject selected = null;
		List<LootListEntry> candidates = new List<LootListEntry>();
		if (dropList.Length == 0)
		{
			return null;
		}
		
		for(int i = 0; i < dropList.Length; ++i)
		{
			LootListEntry cand = dropList[i];
			// An entry qualifies when the roll is below its dropChance, so an entry with 0.3
			// qualifies for rolls under 0.3; among the qualifiers the pick is uniform, not
			// weighted.
			if (cand.prefab != null && chance < cand.dropChance)
				candidates.Add(cand);
		}
		if( candidates.Count == 0) {
			selected = null;
		}else{      		
			selected = candidates[Random.Range(0, candidates.Count)].prefab;
		}
		
		return selected;
	}
	
	public GameObject SelectRewardCollectable()
	{
		
		if (dropList.Length > 0)
		{        
        	if (rewardInstance == null)
        	{
				GameObject rewardPrefab = SelectRandomDropWithChance(Random.Range(0.0f, 1.0f));
				// A roll that picks no entry yields nothing, allowEmptyDrops set or not.
				if (rewardPrefab == null)
				{
					return null;
				}
				rewardInstance = (GameObject)GameObject.Instantiate(rewardPrefab);
				rewardInstance.transform.parent = transform;
				rewardInstance.transform.localPosition = Vector3.zero;
				awardPosition = transform.position;
				bobblePeriod = Random.Range(0.5f, 1.5f) * RandomUtils.RandomSign();
				if (rewardGlows && glowPrefab != null){
					glowInstance = (GameObject)GameObject.Instantiate(glowPrefab);
					glowInstance.transform.parent = rewardInstance.transform;
					glowInstance.transform.localPosition = Vector3.zero + 1.0f*Vector3.forward;
				}
				// Appending this object's name and the frame count ties the subscription name
				// below to this drop list and frame.
				rewardInstance.name = rewardInstance.name + "_" + name + "_" + Time.frameCount;
				
				Dispatcher.Subscribe(rewardInstance.name, "WasCollected", RewardCollected);
			}
			else
			{
				// Later calls keep the same instance and reward, hiding it instead of rolling
				// again.
				ResetReward();
				
			}
		}
		
		return rewardInstance;

	}
	
}
