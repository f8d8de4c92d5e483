/*
 * Shows a texture on the child renderer's material and scales this object to the background
 * camera. Without preserveAspect the plane stretches to the camera's aspect: an orthographicSize
 * of 5 on a 16:9 screen gives a scale of (1.78, 1, 1).
 */
using UnityEngine;

public class BackgroundPlane : MonoBehaviour
{
	public Texture2D texture;
	public Camera backgroundCamera;

	private Material mat;

	void Awake ()
	{
		mat = GetComponentInChildren<Renderer>().material;	
	}

	public void ShowBackgroundCredits()
	{
		ShowImage( Resources.Load("Menus/Textures/CG_parchment") as Texture2D );
	}
	
	public void ShowBackgroundDefault()
	{
		// Skips the rescale when the default image is already showing.
		if ( mat.mainTexture != texture )
		{
			ShowImage( texture );
		}
	}

	void ShowImage( Texture2D image, bool preserveAspect = false )
	{
		float cameraAspect = (float)backgroundCamera.pixelWidth / (float)backgroundCamera.pixelHeight;
		float imageAspect = ( float )image.width / ( float )image.height;
		bool fitWidth = cameraAspect > imageAspect;
		float scale = backgroundCamera.orthographicSize / 5;
		if ( preserveAspect )
		{
			transform.localScale = fitWidth
				? new Vector3( scale * imageAspect, 1, scale )
				: cameraAspect * new Vector3( scale, 1, scale / imageAspect );
		}
		else
		{
			transform.localScale = new Vector3( scale * cameraAspect, 1, scale );
		}
		
		mat.mainTexture = image;
	}
	
	void Start ()
	{
		ShowImage( texture );
	}
}
