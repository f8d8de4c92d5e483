/*
 * Static board that shows a texture loaded by name from Menus/Textures on its ImageScreen child's
 * material.
 */
using UnityEngine;

public class ImageMenuBoard : StaticMenuBoard
{	
	public void Initialize(Menu parentMenu, string imageName)
	{
		base.Initialize(parentMenu, null, null);
		
		var texture = Resources.Load("Menus/Textures/" + imageName) as Texture2D;
		
		var imageTransform = this.transform.Find("ImageScreen");
		var material = imageTransform.GetComponent<MeshRenderer>().material;
		material.SetTexture("_MainTex", texture);
	}
}
