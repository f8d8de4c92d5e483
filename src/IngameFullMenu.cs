/*
 * Full in-game menu that shows the player and opponent scores on text meshes found under MainFrame
 * during Initialize. Adding to a score plays a clip only when audio is on and the menu is shown or
 * sliding in, then refreshes both texts. ResetScores zeroes both scores and relabels the opponent.
 */
using UnityEngine;

public class IngameFullMenu : IngameMenu
{
	int playerScore;
	int opponentScore;
	
	TextMesh playerScoreText;
	TextMesh opponentScoreText;
	TextMesh opponentLabelText;
	
	public AudioClip playerScoredSound;
	public AudioClip opponentScoredSound;

	public override void AddToAllyScore(int score)
	{
		if (this.playAudio && this.isShown)
		{
			AudioSource.PlayClipAtPoint(playerScoredSound, Vector3.zero, 0.3f);
		}

		this.playerScore += score;
		this.UpdateScores();
	}
	
	public override void AddToOpponentScore(int score)
	{
		if (this.playAudio && this.isShown)
		{
			AudioSource.PlayClipAtPoint(opponentScoredSound, Vector3.zero, 0.3f);
		}

		this.opponentScore += score;
		this.UpdateScores();
	}
	
	/// <summary>
	/// The base Initialize must run first, because it sets menuSliderTransform, which these lookups
	/// start from.
	/// </summary>
	protected override void Initialize()
	{
		base.Initialize();
		
		var displayParent = this.menuSliderTransform.Find("InGameMenuDisplay");
		var mainFrame = displayParent.Find("MainFrame");
		
		var playerScoreLabelText = mainFrame.Find("PlayerScoreLabel").GetComponent<TextMesh>();
		playerScoreLabelText.text = TranslationManager.Instance.GetText("You") + ":";
		
		this.playerScoreText = mainFrame.Find("PlayerScoreText").GetComponent<TextMesh>();
		
		this.opponentScoreText = mainFrame.Find("OpponentScoreText").GetComponent<TextMesh>();

		this.opponentLabelText = mainFrame.Find("OpponenttScoreLabel").GetComponent<TextMesh>();
	}
	
	protected override void OnSlidIn()
	{
		// The score texts' screen positions are captured when the slide-in tween completes, so
		// they reflect the shown pose.
		this.playerScoreScreenPosition = this.menuCamera.WorldToScreenPoint(this.playerScoreText.transform.position);
		this.opponentScoreScreenPosition = this.menuCamera.WorldToScreenPoint(this.opponentScoreText.transform.position);
		
		base.OnSlidIn();
	}

    /// <summary>
    /// Both totals go back to 0, and the opponent label becomes the given name followed by a colon.
    /// </summary>
    public override void ResetScores(string opponentName)
    {
		this.opponentLabelText.text = opponentName + ":";
		this.playerScore = this.opponentScore = 0;
		this.UpdateScores();
    }

    /// <summary>
    /// Forwards to the opponent widget that the base Initialize found among the children.
    /// </summary>
    public override void SetArrowCameraTexture(Texture texture)
    {
        this.opponentWidget.SetArrowCameraTexture(texture);
    }
    
    void UpdateScores()
	{
		this.playerScoreText.text = this.playerScore.ToString();
		this.opponentScoreText.text = this.opponentScore.ToString();
	}
}
