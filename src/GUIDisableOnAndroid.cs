/*
 * On Android, deactivates the object and all its children each time it is enabled.
 */
using UnityEngine;

class GUIDisableOnAndroid : MonoBehaviour
{
	void OnEnable()
	{
		if(Application.platform == RuntimePlatform.Android)
		{
			gameObject.SetActiveRecursively(false);
		}
	}
}
