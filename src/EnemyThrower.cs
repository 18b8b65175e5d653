/*
 * Emits a fire or steam particle every frame through a ParticleRenderer message, placed at an
 * emitter found by name under a thrower child and aimed along the emitter's negative right axis.
 */
using UnityEngine;
using System.Collections;

public class EnemyThrower : PlayfieldComponent {
	public enum ThrowerType
	{
		Fire,
		Steam
	}
	public ThrowerType throwerType;
	private Transform emitterTransform;
	
	// Use this for initialization
	IEnumerator Start () 
	{
		foreach(Transform child in transform)
		{
			if(child.name.Contains("thrower"))
			{
				foreach(Transform grandchild in child)
				{
					if(grandchild.name.Contains("emitter"))
					{
						// The search goes on, so the last matching grandchild wins.
						emitterTransform = grandchild;
					}
				}
			}
		}
		yield return null;
	}
	
	// Update is called once per frame
	void Update () 
	{
		if(throwerType == ThrowerType.Fire)
		{
			SendMessage("ParticleRenderer", "DrawParticle", 
				new object[]{
					emitterTransform.position, 
					"Firethrower", 
					-emitterTransform.right,
				});
		}
		if(throwerType == ThrowerType.Steam)
		{
			SendMessage("ParticleRenderer", "DrawParticle", 
				new object[]{
					emitterTransform.position, 
					"Steamthrower", 
					-emitterTransform.right,
				});
		}
	}
}
