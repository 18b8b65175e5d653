/*
 * Holds one creature's aggro total and writes every change to the BlackBoard under this object's
 * name and key "Aggro", where other components read it.
 */
using UnityEngine;

/// <summary>
/// Basic Aggro controller
/// </summary>
public class AggroController : PlayfieldComponent
{
	float currentAggro;
	float previousAggro;

	public float GetAggro()
	{
		return currentAggro;
	}

	public void SetAggro(float aggro)
	{
		currentAggro = aggro;
		BlackBoard.Write(name, "Aggro", currentAggro);
	}

	public void AddAggro(float aggro)
	{
		currentAggro += aggro;
		BlackBoard.Write(name, "Aggro", currentAggro);
	}
}
