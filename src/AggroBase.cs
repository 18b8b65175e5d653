using UnityEngine;

/// <summary>
/// Base for aggro components
/// Requires an AggroController
/// </summary>
[RequireComponent(typeof(AggroController))]
public class AggroBase : PlayfieldComponent
{
	protected AggroController aggroController;

	public void Start()
	{
		base.Start();
		// RequireComponent guarantees this lookup finds a controller on the same object.
		aggroController = GetComponent<AggroController>();
	}
}
