/*
 * Activates inactive child objects one at a time, either on a timer or whenever a configured
 * message arrives in its domain, and stops after generationLimit activations. Each activation is
 * announced to the domain, and the activated child is told this generator's name.
 */
using UnityEngine;

public class EnemyGenerator : PlayfieldComponent
{
	public enum GeneratorType
	{
		Timed,
		OnMessageReceipt
	}
	
	public GeneratorType generatorType;
	public bool randomizeTimer;
	private int generatedEnemyCount;
	
	public string customDomain = string.Empty;
	public string generationMessage = "Generate";
	public float generationTime = 5.0f;
	public float randomTimerMin = 5.0f;
	public float randomTimerMax = 10.0f;
	public int generationLimit = 5;
	
	private float timeForNextGeneration()
	{
		return randomizeTimer ? Random.Range(randomTimerMin, randomTimerMax) : generationTime;
	}

	#region message handlers
	private void Generate()
	{
		GameObject GOToGenerate = null;
		string GONameToGenerate = string.Empty;
		
		if(generatorType == GeneratorType.Timed)
		{
			// Rescheduled before the limit check, so a timed generator keeps firing and announcing
			// GeneratorDidStartTimer even after the limit is reached.
			StartGenerationTimer(timeForNextGeneration());
		}
		
		// The count only grows, so children that deactivate again do not free up a slot.
		if(generatedEnemyCount >= generationLimit)
		{
			return;
		}
				
		// Takes the first inactive child in hierarchy order.
		foreach(Transform childTransform in ourTransform)
		{
			if(!childTransform.gameObject.active)
			{
				GONameToGenerate = childTransform.gameObject.name;
				GOToGenerate = childTransform.gameObject;
				break;
			}
		}
		
		if(GOToGenerate == null)
		{
			return;
		}
		
		GOToGenerate.active = true;
		GOToGenerate.SetActiveRecursively(true);
		generatedEnemyCount++;
		SendMessage(customDomain, "GeneratorDidGenerateEnemy", new object[]{GONameToGenerate});
		SendMessage(GONameToGenerate, "WasGeneratedByGenerator", new object[]{name});
	}
	
	private void StartGenerationTimer(float delay)
	{
		SendMessage(customDomain, "GeneratorDidStartTimer", new object[]{name});
		Timer.Add(delay, Generate, false);
	}

	#endregion
	void Start ()
	{
		base.Start();
		// if we have no custom domain, this-object is our domain
		customDomain = customDomain.Length == 0 ? name : customDomain;
		
		switch(generatorType)
		{
		case GeneratorType.Timed:
			StartGenerationTimer(timeForNextGeneration());
			break;
		case GeneratorType.OnMessageReceipt:
			Subscribe(customDomain, generationMessage, Generate);
			break;
		}
	}

	void Update ()
	{
	}
}
