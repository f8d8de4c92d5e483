/*
 * Plays a flipbook on the "VideoScreen" child from up to four textures, each a grid of square
 * frames four wide. Initialize loads the textures, counts the frames and shows frame 0. Update
 * moves on one frame about every 0.1 s and wraps to the start. UpdateVideo picks the texture and
 * cell, then sets the material's texture, offset and scale.
 */
using UnityEngine;

public class VideoMenuBoard : StaticMenuBoard
{
	private Texture2D video1Texture, video2Texture, video3Texture, video4Texture;
	private float timeSinceLastVideoFrame = 0;
	private int videoFrameIndex = 0;
	private int totalNumberOfFrames = 0;
	private Material videoMaterial;
	private Transform videoScreenTransform;
	
	public void Initialize(Menu parentMenu, string video1Name, string video2Name, string video3Name, string video4Name)
	{
		Initialize(parentMenu, null, null);
		
		videoScreenTransform = transform.Find("VideoScreen");
		videoMaterial = videoScreenTransform.GetComponent<Renderer>().material;

		boardGO = transform.Find("Panel").gameObject;
		transform.parent = parentMenu.menuSliderTransform;
		
		video1Texture = Resources.Load("VideoTextures/" + video1Name) as Texture2D;
		video2Texture = Resources.Load("VideoTextures/" + video2Name) as Texture2D;
		video3Texture = Resources.Load("VideoTextures/" + video3Name) as Texture2D;
		// The fourth clip is optional; the first three must load.
		if (video4Name != null)
		{
			video4Texture = Resources.Load("VideoTextures/" + video4Name) as Texture2D;
		}
		
		// assume frames to be 1:1 and grid to be 4xN
		totalNumberOfFrames = ((16 * video1Texture.height / video1Texture.width) +
							  (16 * video2Texture.height / video2Texture.width) +
							  (16 * video3Texture.height / video3Texture.width) +
							  (video4Name != null ? 16 * video4Texture.height / video4Texture.width : 0));
		
		// A texture gives 16 * height / width frames, so 512x1024 gives 32; UpdateVideo uses only
		// the first clip's count and treats clips two and three as 16 frames each.
		UpdateVideo();
	}
	
	private void Update()
	{
		if (totalNumberOfFrames == 0)
		{
			return;
		}
		
		// Capped at 0.02 s, so after a hitch a frame still needs at least six updates and none is
		// skipped.
		float deltaTime = Mathf.Min(0.02f, Time.deltaTime);
		timeSinceLastVideoFrame += deltaTime;
		
		if (timeSinceLastVideoFrame > 0.10f)
		{
			videoFrameIndex++;
			videoFrameIndex %= totalNumberOfFrames;
			timeSinceLastVideoFrame = 0;

			UpdateVideo();
		}
	}
	
	private void UpdateVideo()
	{
		Texture2D videoTexture;
		
		int vid1frames = (16 * video1Texture.height / video1Texture.width);
		if (videoFrameIndex < vid1frames)
		{
			videoTexture = video1Texture;
		}
		else if (videoFrameIndex < (16 + vid1frames))
		{
			videoTexture = video2Texture;
		}
		else if (videoFrameIndex < (32 + vid1frames))
		{
			videoTexture = video3Texture;
		}
		else 
		{
			videoTexture = video4Texture;
		}
		
		// Frames are square, a quarter of the texture width; numRows is the grid height.
		int frameSize = videoTexture.width / 4;
		int numRows = videoTexture.height / frameSize;
		
		int elementIndex;
		if (videoFrameIndex < vid1frames)
		{
			elementIndex = videoFrameIndex;
		}
		else if (videoFrameIndex < (16 + vid1frames))
		{
			elementIndex = videoFrameIndex - vid1frames;
		}
		else if (videoFrameIndex < (32 + vid1frames))
		{
			elementIndex = videoFrameIndex - vid1frames - 16;
		}
		else 
		{
			elementIndex = videoFrameIndex - vid1frames - 32;
		}
		
		// Screen aspect (z over x); below 1 it shows a centred horizontal band of each square
		// frame.
		float scaleXY = videoScreenTransform.localScale.z / videoScreenTransform.localScale.x;
		
		float offsetX = (elementIndex % 4) * 0.25f;
		// elementIndex / 4 is the row, counted down from the top since UVs start bottom-left: with
		// 4 rows and scaleXY 1, element 5 gives offset (0.25, 0.5).
		float offsetY = 1 - (1 - (1 - scaleXY) * 0.5f + elementIndex / 4) * (1f / numRows);
		
		Vector2 offset = new Vector2(offsetX, offsetY);
		Vector2 scale = new Vector2(0.25f, scaleXY * (1f / numRows));
		
		videoMaterial.SetTexture("_MainTex", videoTexture);
		videoMaterial.SetTextureOffset("_MainTex", offset);
		videoMaterial.SetTextureScale("_MainTex", scale);
	}
}
