/*
 * Drives a bee that rests kinematic at its start point until its hive releases it toward a named
 * target, then flies after that target's blackboard position at a capped speed. When called back
 * it steers home, slows down, and once within 0.2 units snaps into place and turns kinematic
 * again. Its IsLethal blackboard entry is true exactly while it has a target.
 */
using UnityEngine;

[AddComponentMenu("PlayfieldComponents/Enemies/EnemyBee")]
[RequireComponent(typeof(SphereCollider))]
[RequireComponent(typeof(Rigidbody))]
public class EnemyBee : PlayfieldComponent {
	// settables
	private float speed = 2.0f;
	
	// privates
	private Vector3 targetPosition;
	private Vector3 originalPosition;
	private Vector3 velocity;
	private string targetName = string.Empty;
	private bool isMoving = false;
	
	#region Monobehaviour
	[SubscriptionDocumentation
	(   
		"Release an angry bee",
		"", "", 
		"BeehiveDidReleaseBees", new string[] {"<string> target"}
	)]
	[SubscriptionDocumentation
	(        
		"Bees are called back to the hive",
		"", "", 
		"BeehiveDidCallBeesBack", new string[] {}
	)]
	void Start() 
	{
		base.Start();
		
		originalPosition = ourTransform.position;
		Subscribe(name, "BeehiveDidReleaseBees", BeehiveDidReleaseBees);
		Subscribe(name, "BeehiveDidCallBeesBack", BeehiveDidCallBeesBack);
	}

	#endregion
	#region Message handlers
	void Update()
	{
		if(targetName == string.Empty)
		{
			BlackBoard.Write(name, "IsLethal", false);
		}
		else
		{
			BlackBoard.Write(name, "IsLethal", true);
		}
		
		if(!isMoving) return;
		
		// The direction uses the target position stored in the previous frame, before it is
		// refreshed below.
		Vector3 targetPositionDir = (targetPosition - ourTransform.position).normalized;
		// The bee is turned by yaw only: 0 degrees when the target lies to its left, 180
		// otherwise.
		Vector3 euler = new Vector3(0.0f, targetPositionDir.x < 0 ? 0 : 180, 0.0f);
		ourTransform.eulerAngles = euler;
		
		if(targetName == string.Empty)
		{
			targetPosition = originalPosition;
		}
		else
		{
			targetPosition = BlackBoard.Read<Vector3>(targetName, "Position");
		}

		rigidbody.AddForce(targetPositionDir * speed * Time.deltaTime);
		// Keeps the direction but caps the magnitude at speed divided by timeScale.
		rigidbody.velocity = rigidbody.velocity.normalized * Mathf.Min(rigidbody.velocity.magnitude, speed / Time.timeScale);
		
		if(targetName == string.Empty)
		{
			// Damping of 2% per frame while heading home.
			rigidbody.velocity *= 0.98f;
			if(Vector3.Distance(ourTransform.position, targetPosition) < 0.2f)
			{
				ourTransform.position = targetPosition;
				rigidbody.velocity = Vector3.zero;
				rigidbody.angularVelocity = Vector3.zero;
				rigidbody.isKinematic = true;
				isMoving = false;
			}
		}
	}
	
	private void BeehiveDidReleaseBees(Subscription subscription)
	{
		rigidbody.isKinematic = false;
		targetName = subscription.data[0].Read<string>();
		// A single upward kick on release, before Update starts steering.
		rigidbody.AddForce(Vector3.up * speed * Time.timeScale);
		isMoving = true;
	}
	
	private void BeehiveDidCallBeesBack()
	{
		targetName = string.Empty;
	}
	#endregion
}
