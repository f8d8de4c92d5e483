/*
 * Decides whether to prompt the player for a review and runs that prompt. ShouldAskForReview reads
 * stored flags, the days since the last request, network reachability and the count of stages
 * played. AskForReview stamps the request time, keeps the camera and callback, and spawns the menu
 * prefab in front of the camera with this object as its parent. When the menu finishes or quits,
 * the callback runs and the menu object is destroyed; an Ok or Never choice also sets a stored
 * flag that blocks every later prompt.
 */
using UnityEngine;
using System;

public class AskForReviewProcess : MonoBehaviour, IMenuParent
{
	private const int kMinimumDaysToAsk = 20;
	private const int kMinimumStagesPlayed = 15;
	
	private Transform cameraTransform = null;
	private Action onFinished = null;
	private AskForReviewMenu askForReviewMenu = null;
	
	public void AskForReview(Transform cameraTransform, Action onFinished)
	{
		this.cameraTransform = cameraTransform;
		this.onFinished = onFinished;
		
		// The time is stamped before the menu shows, so a Later choice or a quit still restarts
		// the wait checked in ShouldAskForReview.
		ConfigurationManager.Instance.askForReview_dateOfLastRequest = DateTime.Now;
			
		ShowMenu();
	}

	public void OnChildMenuFinished(Menu.Command chosenCommand)
	{
		// AskForReview must have run first, because onFinished is invoked without a null check.
		onFinished();
		
		if (askForReviewMenu != null)
		{
			GameObject.Destroy(askForReviewMenu.gameObject);
			askForReviewMenu = null;
		}
		
		switch (chosenCommand)
		{
		case Menu.Command.Ok:
			{
				ConfigurationManager.Instance.askForReview_hasUserRatedCurrentVersion = true;
			}
			break;
			case Menu.Command.Later:
			{
			}
			break;
			case Menu.Command.Never:
			{
				ConfigurationManager.Instance.askForReview_hasUserDeclinedToRate = true;
			}
			break;
		}
	}

	public void OnChildMenuQuit()
	{
		onFinished();
		
		if (askForReviewMenu != null)
		{
			GameObject.Destroy(askForReviewMenu.gameObject);
			askForReviewMenu = null;
		}
	}

	public bool ShouldAskForReview()
	{
		ConfigurationManager configurationManager = ConfigurationManager.Instance;
	
		if (configurationManager.askForReview_hasUserDeclinedToRate)
		{
			return false;
		}
		
		if (configurationManager.askForReview_hasUserRatedCurrentVersion)
		{
			return false;
		}
		
		DateTime now = DateTime.Now;
		TimeSpan timeSinceLastRequest = now - configurationManager.askForReview_dateOfLastRequest;
		// The comparison is strict: exactly 20.0 days since the last request still returns false.
		bool lapsedEnoughTimeSinceLastRequest = timeSinceLastRequest.TotalDays > kMinimumDaysToAsk;
		
		if (!lapsedEnoughTimeSinceLastRequest)
		{
			return false;
		}
		
		bool hasInternet = Application.internetReachability != NetworkReachability.NotReachable;
		
		if (!hasInternet)
		{
			return false;
		}
		
		return configurationManager.askForReview_stagesPlayed >= kMinimumStagesPlayed;
	}
	
	private void ShowMenu()
	{
		GameObject prefabObject = Resources.Load("Menus/AskForReviewMenu") as GameObject;
		
		askForReviewMenu = (Instantiate(prefabObject, cameraTransform.position, cameraTransform.rotation) as GameObject).GetComponent<AskForReviewMenu>();
		askForReviewMenu.cameraTransform = cameraTransform;
		
		askForReviewMenu.Show(0.1f);
		
		// Through menuParent the menu reports back to OnChildMenuFinished or OnChildMenuQuit on
		// this object.
		askForReviewMenu.menuParent = this;
	}
}
