using UnityEngine;
using UnityEngine.UI;

public class UiTools : MonoBehaviour {
	
	public static void SetAlphaRecursively(Transform t, float a)
	{
		Text q =t.GetComponent<Text>();
		if(q != null)
		{
			q.color = new Color(q.color.r,q.color.g,q.color.b,a);
		}
		Image i =t.GetComponent<Image>();
		if(i != null)
		{
			i.color = new Color(i.color.r,i.color.g,i.color.b,a);
		}

		for(int k=0;k<t.childCount;k++)
		{
			Transform child = t.GetChild(k);
			Text qq =child.GetComponent<Text>();
			if(qq != null)
			{
				qq.color = new Color(qq.color.r,qq.color.g,qq.color.b,a);
			}
			Image ii =child.GetComponent<Image>();
			if(ii != null)
			{
				ii.color = new Color(ii.color.r,ii.color.g,ii.color.b,a);
			}
		}
	}
}
