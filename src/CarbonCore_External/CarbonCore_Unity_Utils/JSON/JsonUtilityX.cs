/*
 * Extension methods that turn a nullable DateTime into the fixed text form "dd/MM/yyyy HH:mm:ss"
 * and back. A null date becomes an empty string, and a null or empty string becomes null, so the
 * two methods round-trip to the second.
 */
using System;
using System.Globalization;
using UnityEngine;


public static class JsonUtilityX  
{
	public static string DateTime2String( this DateTime? dateTime )
	{
		if(dateTime != null)
		{
			// Each field is zero-padded with the day first and hours in 24-hour form, which
			// matches the pattern that String2DateTime parses; fractions of a second are dropped.
			return ((DateTime)dateTime).Day.ToString("00") + "/" + 
				((DateTime)dateTime).Month.ToString("00") + "/" + 
				((DateTime)dateTime).Year.ToString("0000") + " " + 
				((DateTime)dateTime).Hour.ToString("00") + ':' +
				((DateTime)dateTime).Minute.ToString("00") + ':' +
				((DateTime)dateTime).Second.ToString("00");
		}
		return string.Empty;
	}

	public static DateTime? String2DateTime( this string str )
	{
		// ParseExact with the invariant culture throws FormatException for any text that does not
		// match the pattern exactly.
		return (str != null && str != string.Empty) 
			? (DateTime?)DateTime.ParseExact(str, "dd/MM/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) 
			: null;

	}
}
