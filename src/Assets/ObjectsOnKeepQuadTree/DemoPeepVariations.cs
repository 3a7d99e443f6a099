/*
 * An asset holding peep prefab lists; DemoPeepController reads only the A and B lists and picks
 * from them at random.
 */
using System.Collections.Generic;
using UnityEngine;

public class DemoPeepVariations : ScriptableObject
{
	public List<GameObject> peepVariationA;

	public List<GameObject> peepVariationB;

	public List<GameObject> peepKids;

	public List<GameObject> peepTeens;

	public List<GameObject> peepAdults;
}
