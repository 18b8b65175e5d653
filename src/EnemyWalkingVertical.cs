/*
 * A walking enemy that patrols a ledge: it reverses when a one-unit downward linecast from one
 * unit ahead finds no LevelGeometry, and it starts its jump attack only while facing left.
 * Otherwise it runs the same sequence as the horizontal walker: distance-based polling, then idle,
 * then a jump 0.4 seconds later.
 */
using UnityEngine;

[AddComponentMenu("PlayfieldComponents/Enemies/EnemyWalking")]
public class EnemyWalkingVertical : PlayfieldComponent {
	public string assetLinkName = string.Empty;
	public float attackRange = 3.0f;
	public float attackForce = 1.0f;
	public float maxSpeed = 1.0f;
	
	private Transform previousPlatform;
	private Transform currentPlatform;
	private string nearestName;
	private float nearestDistance;
	private Vector3 nearestPosition;
    private float speed = 1.0f;
	private float controllerWidth = 0.5f;
	private Vector3 currentWalkDirection = Vector3.left;
	private Vector3 previousWalkDirection = Vector3.left;
	private Vector3 nearestDirection = Vector3.down;
	private Vector3 previousDirection = Vector3.down;
	private Timer changeDirectionTimer;
	private Animation animation;
	private bool isWalking = true;
	private Timer updateAttackTimer;
	
	void Start() 
	{
		base.Start();
		
		// With no asset link the attack timer stays null and the enemy never walks.
		if(assetLinkName == string.Empty)
		{
			return;
		}
		
		animation = ourTransform.Find(assetLinkName).GetComponent<Animation>();
		animation["walk"].speed *= 3.0f;
		animation["jump"].speed *= 2.0f;
		animation.Play("walk");
		updateAttackTimer = Timer.Add(0.0f, UpdateAttack, true);
	}

	void Update() 
	{
		if(rigidbody.useGravity)
		{
			rigidbody.velocity = rigidbody.velocity.normalized * Mathf.Min(maxSpeed, rigidbody.velocity.magnitude);
			// While airborne, its up axis turns toward world left by at most 2 degrees per frame.
			ourTransform.rotation = Quaternion.RotateTowards(ourTransform.rotation,  Quaternion.LookRotation(Vector3.forward, Vector3.left), 2f);
		}
		else
		{
			if(!isWalking)
			{
				return;
			}
			
			if(updateAttackTimer == null)
			{
				return;
			}
			
			if(!GetNearestWalkablePlatform())
			{
				return;		
			}
			
			ourTransform.position += currentWalkDirection * speed * Time.deltaTime;
			
			// Scale is set after moving, so it follows this frame's edge check; x is 1 facing left
			// and -1 facing right.
			ourTransform.localScale = new Vector3(currentWalkDirection == Vector3.left ? 1 : -1, 1f, 1f);	
		}
	}
	
	private void UpdateAttack()
	{
		if(!this)
		{
			return;
		}
		
		Vector3 playerPosition = BlackBoard.Read<Vector3>("Player", "Position");		
		if(playerPosition.magnitude == 0)
		{
			return;
		}
		
		float distance = Vector3.Distance(ourTransform.position, playerPosition);
		updateAttackTimer.delay = TimerUtils.GetDelayFromDistance(distance);

		// Facing right blocks the attack entirely, though the polling delay above has already been
		// updated.
		if(currentWalkDirection == Vector3.right)
		{
			return;
		}
		
		if(distance < attackRange)
		{
			if(!MiscUtils.IsOnScreen(ourTransform.position))
			{
				return;
			}
			
			animation.Play("idle");
			isWalking = false;
			updateAttackTimer.Remove();
			updateAttackTimer = null;
			Timer.Add(0.4f, JumpAttack);
		}
	}
	
	private void JumpAttack()
	{
		Vector3 playerPosition = BlackBoard.Read<Vector3>("Player", "Position");		
		rigidbody.isKinematic = false;
		rigidbody.useGravity = true;
		rigidbody.velocity = new Vector3(Mathf.Sign(playerPosition.x-ourTransform.position.x),3,0)*attackForce;
		animation.Play("jump");
	}

	private bool GetNearestWalkablePlatform()
	{		 
		if(!isOnWalkablePlatform())
		{
			// Reverses before this frame's step, so the step in Update goes the other way.
			currentWalkDirection = currentWalkDirection == Vector3.left ? Vector3.right : Vector3.left;
		}
		return true;		
	}
	
	
	private bool Linecast(Vector3 start, Vector3 direction, out RaycastHit hit)
	{
		int layermask = 1 << LayerMask.NameToLayer("LevelGeometry");
		if(Physics.Linecast(start, start+direction, out hit, layermask))
		{
			return true;
		}

		return false;	
	}
	
	private bool isOnWalkablePlatform()
	{
		RaycastHit hit;
		// The probe starts one unit ahead in the walking direction and ends one unit below that
		// point.
		Vector3 start = ourTransform.position + currentWalkDirection.normalized;
		if(Linecast(start, Vector3.down, out hit))
		{
			return true;	
		}

		return false;
	}



}
