/*
 * Throws this object's rope once at startup toward a point 100 units away along the chosen axis
 * direction.
 */
using UnityEngine;

[AddComponentMenu ("PlayfieldComponents/Rope/ThrowRopeToDirection")]
public class ThrowRopeToDirection : PlayfieldComponent
{
	public enum Direction
	{
		Up,
		Down,
		Left,
		Right
	}
	public Direction direction;

	void Start ()
	{
		base.Start ();
		Vector2 directionVector = Vector2.zero;
		
		switch (direction)
		{
		case Direction.Up:
			directionVector = Vector2.up;
			break;
			
		case Direction.Down:
			directionVector = -Vector2.up;
			break;
			
		case Direction.Left:
			directionVector = -Vector2.right;
			break;
			
		case Direction.Right:
			directionVector = Vector2.right;
			break;

		default:
			break;
		}

		// If no case matches, the vector stays zero and the throw targets the object's own
		// position. Example: Left from (3, 2) throws toward (-97, 2).
		Vector2 position = (Vector2)transform.position + (directionVector * 100f);
		SendMessage (name, "ThrowRopeTo", position);
	}
}
