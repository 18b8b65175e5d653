/*
 * Moves an enemy along level geometry and turns it into a gravity-driven jump attack once the
 * player is close. A repeating timer runs UpdateAttack at a distance-based rate. When the player
 * is within range and ahead, and the enemy is on screen, the timer is removed, walking stops and
 * JumpAttack fires 0.4 seconds later. Until then Update steps the enemy along currentWalkDirection
 * and reverses it whenever the nearest surface found by four short linecasts is not below.
 */
using UnityEngine;

[AddComponentMenu("PlayfieldComponents/Enemies/EnemyWalking")]
public class EnemyWalking : PlayfieldComponent {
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
		
		// Without an asset link the attack timer is never created, and Update's walking branch
		// then returns every frame, so the enemy stays in place.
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
		if(currentWalkDirection == Vector3.right)
		{
			ourTransform.localScale = new Vector3(-1.0f, 1.0f, 1.0f);		
		}
		else
		{
			ourTransform.localScale = new Vector3(1.0f, 1.0f, 1.0f);			
		}
		
		if(rigidbody.useGravity)
		{
			// Once the jump has switched gravity on, speed is capped at maxSpeed and the up axis
			// turns at most 2 degrees per frame toward the walking direction.
			rigidbody.velocity = rigidbody.velocity.normalized * Mathf.Min(maxSpeed, rigidbody.velocity.magnitude);
			ourTransform.rotation = Quaternion.RotateTowards(ourTransform.rotation,  Quaternion.LookRotation(Vector3.forward, currentWalkDirection), 2f);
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

		if(distance < attackRange)
		{
			Vector3 shouldBeWalkingDirection = Vector3.left;
			if(playerPosition.x > ourTransform.position.x)
			{
				shouldBeWalkingDirection = Vector3.right;
			}
				
			// Attacks only when the player is ahead; a player behind is ignored until the enemy
			// turns.
			if(shouldBeWalkingDirection != currentWalkDirection)
			{
				return;
			}
			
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
		// Leaps toward the player's side; with attackForce 1 and the player to the left this gives
		// (-1, 3, 0).
		rigidbody.velocity = new Vector3(Mathf.Sign(playerPosition.x-ourTransform.position.x),3,0)*attackForce;
		animation.Play("jump");
	}

	// raycast in all directions to find the nearest platform that we can walk on
	private bool GetNearestWalkablePlatform()
	{
		if(!LinecastAll())
		{
			return false;
		}
		
		if(!isOnWalkablePlatform())
		{
			return false;
		}

		// Any nearest surface other than below reverses the walk and takes one extra step in the
		// new direction.
		if(nearestDirection != Vector3.down)
		{
			currentWalkDirection = currentWalkDirection == Vector3.right ? Vector3.left : Vector3.right;
			ourTransform.position += currentWalkDirection * speed * Time.deltaTime;
		}
		
		return true;		
	}
	
	private bool LinecastAll()
	{
		// Reset so that only this call's hits are compared; Linecast lowers nearestDistance on
		// each closer hit, so the direction left set is the closest one, and on a tie the earlier
		// cast wins.
		nearestDistance = float.MaxValue;
		nearestDirection = Vector3.zero;
		
		RaycastHit hit;
		Vector3 position = ourTransform.position;
		
		if(Linecast(position, Vector3.up, out hit))
		{
			nearestDirection = Vector3.up;
		}
		
		if(Linecast(position, Vector3.down, out hit))
		{
			nearestDirection = Vector3.down;
		}
		
		if(Linecast(position, Vector3.left, out hit))
		{
			nearestDirection = Vector3.left;
		}
		
		if(Linecast(position, Vector3.right, out hit))
		{
			nearestDirection = Vector3.right;
		}
		
		// With no hit, the previous direction is turned a quarter (up to left, down to right, left
		// to down, right to up) and previousDirection stays unchanged.
		if(nearestDirection == Vector3.zero)
		{
			if(previousDirection == Vector3.up)
			{
				nearestDirection = Vector3.left;
			}
			if(previousDirection == Vector3.down)
			{
				nearestDirection = Vector3.right;
			}
			if(previousDirection == Vector3.left)
			{
				nearestDirection = Vector3.down;
			}
			if(previousDirection == Vector3.right)
			{
				nearestDirection = Vector3.up;
			}
		}
		else
		{
			previousDirection = nearestDirection;
		}
		
		return true;	
	}
	
	private bool Linecast(Vector3 start, Vector3 direction, out RaycastHit hit)
	{
		int layermask = 1 << LayerMask.NameToLayer("LevelGeometry");
		// The segment runs from half a unit behind start to one unit ahead, 1.5 units in all,
		// against the LevelGeometry layer only.
		if(Physics.Linecast((start-direction*0.5f), start+direction, out hit, layermask))
		{
			if(hit.distance < nearestDistance)
			{
				nearestDistance = hit.distance;
				return true;
			}
		}

		return false;	
	}
	
	private bool isOnWalkablePlatform()
	{
		return true;
	}



}
