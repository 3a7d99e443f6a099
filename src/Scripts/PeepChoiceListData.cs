/*
 * A serializable holder for one integer, amountPerList, and nothing else.
 */
using System;

[Serializable]
public class PeepChoiceListData
{
	public int amountPerList;
}
