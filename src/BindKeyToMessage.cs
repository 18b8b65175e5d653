/*
 * Each frame, when the chosen key goes down, sends the configured message, domain and argument
 * through the Dispatcher.
 */
using UnityEngine;

public class BindKeyToMessage : MonoBehaviour {

	public KeyCode key;
	public string message, domain, argument = string.Empty;
	
	void Update () {
	
		if (Input.GetKeyDown(key)){
			Dispatcher.SendMessage(domain,message, argument);
		}
	}
}
