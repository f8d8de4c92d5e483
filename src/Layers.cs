using UnityEngine;

public class Layers
{
	// http://docs.unity3d.com/Documentation/Components/LayerBasedCollision.html

	public enum Layer
	{
		Default,
		TransparentFX,
		Ignore_Raycast,
		Bultin_3,
		Water,
		Builtin_5,
		Builtin_6,
		Builtin_7,
		PlayerBow,									// for bow and arrow smoke trail, which should (1) ignore raycasts, and (2) not cast shadows
		ScoreBar = 20,
		Menu,										// can be easily distinguished from 3d things while GetHit()
		MenuBackground
	}

	public static int Mask ( Layer layer )
	{
		return 1 << ( int ) layer ;
	}
}
