/*
 * A starting currency row; ParkDatabase reads only the first row's soft and hard amounts.
 */
using System;

[Serializable]
public class ParkStartingResources
{
	public int id;
	public int softCurrency;
	public int hardCurrency;
}
