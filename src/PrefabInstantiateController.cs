/*
 * Maps messages to actions on named prefabs or scene objects, configured through the inspector
 * list bindings. Start indexes the bindings twice, by object name and by domain:message, and
 * subscribes one shared callback. That callback finds its binding again from the subscription's
 * own domain and message, picks a position, and then activates, instantiates or destroys the
 * object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PrefabInstantiateController : GameScript
{
	[System.Serializable]
	public class PrefabBinding
	{
		[SerializeField]
		public enum Action
		{
			Activate,
			Destroy,
			Instantiate
		}
		
		public enum PositionDataType
		{
			KeepOriginal,
			Domain,
			MessageVector2,
			MessageVector3
		}
		
		public Action action;
		public PositionDataType positionDataType;
		public string messageDomain;
		public string messageName;
		public string objectName;
		public Subscription subscription;
		public GameObject prefab;
		
		public PrefabBinding(string domain, string msg, string name)
		{
			messageName = msg;
			messageDomain = domain;
			objectName = name;
			subscription = null;
			prefab = null;
		}
		
		/// <summary>
		/// Key format must match HashForSubscription, since the callback looks bindings up by
		/// rebuilding this string.
		/// </summary>
		public string hash()
		{
			return messageDomain + ":" + messageName;
		}
	}
	
	public List<PrefabBinding> bindings = new List<PrefabBinding>();
	
	private Hashtable prefabBindingsHashtable;
	private Hashtable prefabsHashtable;
	
	// Use this for initialization
	void Start ()
	{
		base.Start();
		
		prefabsHashtable = new Hashtable();
		prefabBindingsHashtable = new Hashtable();
		
		foreach(PrefabBinding binding in bindings)
		{
			// Hashtable.Add throws on a repeated key, so object names and domain:message pairs
			// must each be unique across bindings.
			prefabsHashtable.Add(binding.objectName, binding.prefab);
			prefabBindingsHashtable.Add(binding.hash(), binding);
			Subscribe(binding.messageDomain, binding.messageName, PrefabInstantiateEventCallback);
		}
	}
	
	private string HashForSubscription(Subscription sub)
	{
		return (sub.domain + ":" + sub.message);
	}
	
	private void PrefabInstantiateEventCallback(Subscription sub)
	{
		PrefabBinding binding = (PrefabBinding)prefabBindingsHashtable[HashForSubscription(sub)];
		
		// Object is fetched by name through prefabsHashtable; a missing or null object ends the
		// call.
		GameObject prefab = (GameObject)prefabsHashtable[binding.objectName];
		
		if(prefab == null)
		{
			return;
		}
		
		if( binding.action == PrefabBinding.Action.Destroy )
		{
			// Unity defers the destruction to the end of the frame.
			Destroy(prefab);
		}
		
		Vector3 position = Vector3.zero;
		
		switch( binding.positionDataType )
		{
		case PrefabBinding.PositionDataType.KeepOriginal:
			position = prefab.transform.position;
			break;
		case PrefabBinding.PositionDataType.Domain:
			// Reads the Position entry the domain writes to the blackboard, as BalloonEnemy does
			// under its own name every frame.
			position = BlackBoard.Read<Vector3>(binding.messageDomain, "Position");
			break;
		case PrefabBinding.PositionDataType.MessageVector2:
			// Vector2 payload converts to a Vector3 with z set to 0.
			position = sub.data[0].Read<Vector2>();
			break;
		case PrefabBinding.PositionDataType.MessageVector3:
			position = sub.data[0].Read<Vector3>();
			break;
		}
		
		if( binding.action == PrefabBinding.Action.Activate )
		{
			prefab.transform.position = position;
			// Moves the existing object before activating it and all its children.
			prefab.SetActiveRecursively(true);
		}
		else if( binding.action == PrefabBinding.Action.Instantiate )
		{
			// Clones with identity rotation; the clone is not tracked afterwards.
			Instantiate(prefab, position, Quaternion.identity);
		}
	}
}
