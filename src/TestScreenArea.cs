/*
 * Draws tex over screenArea given as screen fractions, e.g. (0.5,0,0.5,0.25) on 800x600 covers
 * 400x150 at 400,0.
 */
using UnityEngine;

[ExecuteInEditMode]
public class TestScreenArea : MonoBehaviour 
{
	public Rect screenArea;
	public Texture2D tex;

	void OnGUI()
	{
		Rect r = new Rect(screenArea.x * Screen.width, 
		                  screenArea.y * Screen.height, 
		                  screenArea.width * Screen.width, 
		                  screenArea.height * Screen.height);
		GUI.DrawTexture(r, tex);
	}
}
