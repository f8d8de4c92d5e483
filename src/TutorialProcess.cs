/*
 * Runs the shooting tutorial as a state machine. StartTutorial shows a video menu, and each menu's
 * Ok, reported through OnChildMenuFinished, moves to the next state and resumes shooting. While
 * shooting, OnTargetEvent only sets injured/killed flags for the current target.
 * OnArrowCameraReturned judges those flags and pauses with the next TutorialMenu. The flags are
 * cleared whenever shooting resumes, and after the goat the game loads a level or returns to the
 * main menu.
 */
using System;
using UnityEngine;

public class TutorialProcess : MonoBehaviour, IMenuParent
{
	public enum State
	{
		Init,
		
		ShowingVideo,
		
		ShowingHitTheDeer,
		
		ShootingDeer,
		DeerInjured,
		DeerKilled,
		
		ShootingBoar,
		BoarKilled,

		ShootingGoat,
		GoatKilled,
		
		Finished,
	}
	
	/// <summary>
	/// Must be assigned before Awake, which subscribes to all three.
	/// </summary>
	public ArrowTarget deer;
	public ArrowTarget boar;
	public ArrowTarget goat;
	
 	private TutorialMenu tutorialMenu = null;
 	private Menu videoMenu = null;
    private Transform cameraTransform;

	private bool targetInjured = false;
	private bool targetKilled = false;
	private State state = State.Init;

    private void Awake()
    {
		deer.OnTargetEvent += OnTargetEvent;
		boar.OnTargetEvent += OnTargetEvent;
		goat.OnTargetEvent += OnTargetEvent;
		
		// Removed again in OnDestroy.
		Singletons.gameManager.player.OnArcherArrowCameraReturned += OnArrowCameraReturned;
    }

	private void OnArrowCameraReturned()
	{
		// Judged when the arrow camera returns rather than on impact; if both flags are set,
		// injury wins and DeerInjured is chosen.
		if (state == State.ShootingDeer)
		{
			if (targetInjured)
			{
				state = State.DeerInjured;
				ShowMenu();
			}
			else if (targetKilled)
			{
				state = State.DeerKilled;
				ShowMenu();
			}
		}
		else if (state == State.DeerInjured)
		{
			// Here the injured message was already dismissed, so further injuries do nothing and
			// only a kill advances.
			if (targetKilled)
			{
				state = State.DeerKilled;
				ShowMenu();
			}
		}
		
		else if (state == State.ShootingBoar)
		{
			if (targetKilled)
			{
				state = State.BoarKilled;
				ShowMenu();
			}
		}
		
		else if (state == State.ShootingGoat)
		{
			if (targetKilled)
			{
				state = State.GoatKilled;
				ShowMenu();
			}
		}
	}
	
	
	public void OnChildMenuFinished(Menu.Command chosenCommand)
	{
		// Both menus are dropped before the state is read, so a new menu from ShowMenu isn't
		// destroyed.
		if (tutorialMenu != null)
        {
            Destroy(tutorialMenu);
            tutorialMenu = null;
		}
		
		if (videoMenu != null)
        {
            Destroy(videoMenu);
            videoMenu = null;
		}
		
		switch (state)
		{
		case State.ShowingVideo:
			state = State.ShowingHitTheDeer;
			ShowMenu();
			break;
			
		case State.ShowingHitTheDeer:
			state = State.ShootingDeer;
			Singletons.gameManager.Unpause();
			Singletons.gameManager.EnableShooting();
			targetInjured = targetKilled = false;
			// The tutorial counts as shown as soon as the first shooting stage starts.
			ConfigurationManager.Instance.hasShownTutorial = true;
			break;
			
		case State.DeerInjured:
			// state remains same
			Singletons.gameManager.Unpause();
			Singletons.gameManager.EnableShooting();
			targetInjured = targetKilled = false;
			break;
			
		case State.DeerKilled:
			state = State.ShootingBoar;
			Singletons.gameManager.SetTiltControl(true, false, -50, 0, -20f / 3, 20);
			Singletons.gameManager.Unpause();
			Singletons.gameManager.EnableShooting();
			targetInjured = targetKilled = false;
			break;
			
		case State.BoarKilled:
			state = State.ShootingGoat;
			Singletons.gameManager.SetTiltControl(true, true, -50, 50, -20f / 3, 20);
			Singletons.gameManager.Unpause();
			Singletons.gameManager.EnableShooting();
			targetInjured = targetKilled = false;
			break;
			
		case State.GoatKilled:
			// The first completion starts Wilbur stage one and marks it started; later completions
			// go to the main menu.
			if (ConfigurationManager.Instance.hasStartedToPlayWilbur)
			{
				// handle it like normal game
				LevelsManager.instance.FadeToMainMenu();
			}
			else
			{
				LevelsManager.instance.level = LevelsManager.Level.Wilbur;
				LevelsManager.instance.stage = LevelsManager.Stage.One;
				ConfigurationManager.Instance.hasStartedToPlayWilbur = true;
				LevelsManager.instance.FadeToLoadLevel();
			}
			
			break;
			
		}
	}
	
	/// <summary>
	/// Only removes the menus; the state and the pause stay as they are.
	/// </summary>
	public void OnChildMenuQuit()
	{
		if (tutorialMenu != null)
        {
            Destroy(tutorialMenu);
            tutorialMenu = null;
		}
		
		if (videoMenu != null)
        {
            Destroy(videoMenu);
            videoMenu = null;
		}
	}
	
	private void OnDestroy()
	{
		if (Singletons.gameManager != null)
		{
			Singletons.gameManager.player.OnArcherArrowCameraReturned -= OnArrowCameraReturned;
		}
	}
	
	/// <summary>
	/// Only the current stage's target counts: the deer reports injury and destruction, the boar
	/// and goat only destruction.
	/// </summary>
	private void OnTargetEvent(ArrowTarget sender, ArrowTarget.TargetEvent _event)
	{
		if (state == State.ShootingDeer || state == State.DeerInjured)
		{
			if (sender == deer)
			{
				if (_event.Type == ArrowTarget.TargetEvent.EType.Injured)
				{
					targetInjured = true;
				}
				else if (_event.Type == ArrowTarget.TargetEvent.EType.Destroyed)
				{
					targetKilled = true;
				}
			}
		}
		else if (state == State.ShootingBoar)
		{
			if (sender == boar)
			{
				if (_event.Type == ArrowTarget.TargetEvent.EType.Destroyed)
				{
					targetKilled = true;
				}
			}
		}
		else if (state == State.ShootingGoat)
		{
			if (sender == goat)
			{
				if (_event.Type == ArrowTarget.TargetEvent.EType.Destroyed)
				{
					targetKilled = true;
				}
			}
		}
	}

    private void ShowMenu(System.Action onComplete = null)
    {
        // Stays paused until OnChildMenuFinished unpauses.
        Singletons.gameManager.DisableShooting();
        Singletons.gameManager.Pause();

        var prefab = Resources.Load("Menus/TutorialMenu") as GameObject;
        // Uses the camera given to StartTutorial, so that must run first.
        var go = Instantiate(prefab, cameraTransform.position, cameraTransform.rotation) as GameObject;
        tutorialMenu = go.GetComponent<TutorialMenu>(); 

        tutorialMenu.cameraTransform = cameraTransform;
        tutorialMenu.menuParent = this;
        tutorialMenu.SetState(state);
        tutorialMenu.Show(0, onComplete);
    }
	
	private void ShowVideo()
	{
        Singletons.gameManager.DisableShooting();
        Singletons.gameManager.Pause();
		
		// Placed at Camera.main, not the stored camera.
		var prefab = Resources.Load("Menus/ShowHowToShootMenu") as GameObject;
		Transform mainCameraTransform = Camera.main.transform;
		var go = Instantiate(prefab, mainCameraTransform.position, mainCameraTransform.rotation) as GameObject;
		videoMenu = go.GetComponent<Menu>(); 
		
        videoMenu.Show(0, null);
        videoMenu.menuParent = this;

		// From this state, the video menu's Ok moves the tutorial on to ShowingHitTheDeer.
		state = State.ShowingVideo;
	}
	
	public void StartTutorial(Transform cameraTransform)
	{
		this.cameraTransform = cameraTransform;
		ShowVideo();
	}
}
