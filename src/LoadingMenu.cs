/*
 * Counts seconds since the last Show: Show resets showTime before the base show, and each Update
 * adds the frame time.
 */
using UnityEngine;
using System;

public class LoadingMenu : Menu
{
	protected SpinningMenuBoard spinningMenuBoard;
	
	public float showTime {get; private set;}
	
	
	// Update is called once per frame
	void Update()
	{
		MenuUpdate();

		this.showTime += Time.deltaTime;
	}
	
	void FixedUpdate()
	{
		MenuFixedUpdate();
	}
	public override void Show(float delay = 0, System.Action onComplete = null)
	{
		this.showTime = 0f;
		
		base.Show(delay, onComplete);
	}
}
