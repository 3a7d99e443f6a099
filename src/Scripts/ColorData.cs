/*
 * Card data carrying a hex color code without the leading '#'.
 */
using Evrivik.RCTM.Utils;
using System;
using UnityEngine;

[Serializable]
public class ColorData : BaseCardData
{
	public string colorCode;

	public Color GetCardColor()
	{
		Color cardColor = Color.white;
		// A null or empty code keeps white. Otherwise '#' and an opaque 'FF' alpha are added, so
		// 'FF8000' parses as '#FF8000FF'.
		if (this.colorCode != null && this.colorCode != string.Empty)
		{
			UnityEngine.ColorUtility.TryParseHtmlString("#" + this.colorCode + "FF", out cardColor);
		}
		return cardColor;
	}
}
