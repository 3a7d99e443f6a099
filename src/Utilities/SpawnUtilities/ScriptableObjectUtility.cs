/*
 * Exposes a CreateAsset method generic over ScriptableObject subtypes.
 */
using UnityEngine;

public static class ScriptableObjectUtility
{
	public static void CreateAsset<T>() where T : ScriptableObject
	{}
}
