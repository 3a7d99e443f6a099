/*
 * Sets the alpha of Text and Image colors on a transform and its direct children, keeping each
 * color's RGB.
 */
using UnityEngine;
using UnityEngine.UI;

public class UiTools : MonoBehaviour {
	
	public static void SetAlphaRecursively(Transform t, float a)
	{
		Text text =t.GetComponent<Text>();
		if(text != null)
		{
			// Color is a struct, so a new one is built: (1,0,0,1) with a=0.5 becomes (1,0,0,0.5).
			text.color = new Color(text.color.r,text.color.g,text.color.b,a);
		}
		Image image =t.GetComponent<Image>();
		if(image != null)
		{
			image.color = new Color(image.color.r,image.color.g,image.color.b,a);
		}

		// Visits direct children only; grandchildren keep their alpha.
		for(int k=0;k<t.childCount;k++)
		{
			Transform child = t.GetChild(k);
			Text childText =child.GetComponent<Text>();
			if(childText != null)
			{
				childText.color = new Color(childText.color.r,childText.color.g,childText.color.b,a);
			}
			Image childImage =child.GetComponent<Image>();
			if(childImage != null)
			{
				childImage.color = new Color(childImage.color.r,childImage.color.g,childImage.color.b,a);
			}
		}
	}
}
