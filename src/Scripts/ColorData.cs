using Evrivik.RCTM.Utils;
using System;
using UnityEngine;

[Serializable]
public class ColorData : BaseCardData
{
	public string colorCode;

	public Color GetCardColor()
	{
		Color white = Color.white;
		if (this.colorCode != null && this.colorCode != string.Empty)
		{
			UnityEngine.ColorUtility.TryParseHtmlString("#" + this.colorCode + "FF", out white);
		}
		return white;
	}
}
