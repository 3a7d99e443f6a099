/*
 * Serializable record pairing a string id with a string value.
 */
using System;

[Serializable]
public class LocalizationData
{
	public string strId;
	public string strValue;
}
