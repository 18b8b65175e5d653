/*
 * Turns the GUILayer on while the pause or results screen is shown and off again in
 * DidArriveToGameView. It starts animations by name through ITweenAnimationDidStart messages.
 */
using UnityEngine;

public class GUICamera : GameScript {
	
	public GameObject pauseScreen;
	public GameObject resultsScreen;
	GUILayer guiLayer;
	
	void Start()
	{
		base.Start();
		
		guiLayer = GetComponent<GUILayer>();
		// The layer starts disabled, so no GUI layer is drawn during play.
		guiLayer.enabled = false;
		
		Subscribe("GUI", "PauseButtonPressed", MoveToPauseScreen);
		Subscribe("GUI", "ReturnButtonPressed", MoveToGameView);
		Subscribe("GUI", "ShowResultsScreen", MoveToResultsScreen);
	}
	
	void MoveToPauseScreen()
	{
		guiLayer.enabled = true;
		SendMessage(name, "ITweenAnimationDidStart", "MoveToPauseScreen");
	}
	
	void MoveToGameView()
	{
		SendMessage("Game", "ReturnToGame");
		SendMessage("GUICamera", "ITweenAnimationDidStart", "MoveToGameView");
	}

	void MoveToResultsScreen()
	{
		guiLayer.enabled = true;
		SendMessage("GUICamera", "ITweenAnimationDidStart", "MoveToResultsScreen");
		resultsScreen.SetActiveRecursively(true);
	}
	
	void DidArriveToGameView()
	{
		guiLayer.enabled = false;
	}
}
