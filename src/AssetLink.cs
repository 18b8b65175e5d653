/*
 * Holds two public GameObject arrays: inspector-set prefabs and one hidden from the Inspector.
 */
using UnityEngine;

public class AssetLink : GameScript {
	public GameObject[] linkedPrefabs;
	
	[HideInInspector]
	public GameObject[] instantiatedObjects;
}
