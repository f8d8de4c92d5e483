/*
 * Tracks the live score texts and fires a single stored callback when the last one deregisters.
 */
using UnityEngine;
using System.Collections.Generic;

public class ScoreTextManager : MonoBehaviour
{
	private HashSet<ScoreText> scoreTexts = new HashSet<ScoreText>();
	
	private System.Action onAllScoreTextsFinished;
	
	public 
	void ClearAllScoreTextsImmediately()
	{
		if (scoreTexts.Count > 0) Debug.LogWarning("ScoreTextManager.ClearAllScoreTextsImmediately, should have no scoreTexts, but still has " + scoreTexts.Count);
		// Iterates over a copy so the loop stays valid even if the calls change scoreTexts.
		foreach (ScoreText scoreText in new HashSet<ScoreText>(scoreTexts))
			scoreText.ReturnToPool();
	}
	
	public
	void Deregister(ScoreText scoreText)
	{
		scoreTexts.Remove(scoreText);
		
		if (scoreTexts.Count == 0 && onAllScoreTextsFinished != null)
		{
			onAllScoreTextsFinished();
			onAllScoreTextsFinished = null;
		}
	}

	public 
	void Register(ScoreText scoreText)
	{
		scoreTexts.Add(scoreText);
	}
	
	/// <summary>
	/// Calls back immediately when there are none. Otherwise Deregister fires the stored callback
	/// once the set becomes empty, and a second call before then replaces it.
	/// </summary>
	public
	void SendAllScoreTextsToIngameMenu(System.Action onComplete)
	{
		if (scoreTexts.Count == 0)
			onComplete();
		else
		{
			onAllScoreTextsFinished = onComplete;
			foreach (ScoreText scoreText in new HashSet<ScoreText>(scoreTexts))
				scoreText.MoveToIngameMenu();
		}
	}
}
