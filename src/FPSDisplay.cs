/*
 * Shows a smoothed frames-per-second reading in a UI text each frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class FPSDisplay: MonoBehaviour
{
	public UnityEngine.UI.Text fpsText;
	
	private float frameTime=0.1f;
	
	private void Update()
	{
        // Each new frame adds 10% weight, damping spikes.
        frameTime = 0.9f*frameTime+0.1f*Time.deltaTime;
		fpsText.text="FPS "+Mathf.RoundToInt(1/frameTime);
	}
	
	public void GotoMain(){
	}
}
