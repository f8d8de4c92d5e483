/*
 * Menu board showing a texture on the "Image" child of "Panel", reporting itself kYAditionalHeight
 * taller than the base board.
 */
using UnityEngine;

public class StaticMenuImageBoard : MenuBoard
{
    public float kYAditionalHeight = 0.05f;
    
    public override float GetHeight()
    {
        return base.GetHeight() + kYAditionalHeight;
    }

    public void Initialize(Menu parentMenu, Texture2D image)
    {
        // The base Initialize runs before boardGO and the parent are set; a null image leaves the
        // texture untouched.
        Initialize(parentMenu, null, null);
        
        boardGO = transform.Find("Panel").gameObject;
        transform.parent = parentMenu.menuSliderTransform;
        
        if (image != null)
        {
            SetImage(image);
        }
        
    }

    public void SetImage(Texture2D image)
    {
        boardGO.transform.Find("Image").GetComponent<Renderer>().material.mainTexture = image;
    }
}
