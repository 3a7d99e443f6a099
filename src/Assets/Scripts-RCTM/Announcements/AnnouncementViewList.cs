/*
 * Holds, on a Resources prefab, the announcement prefabs that AnnouncementManager loads by name.
 */
using System.Collections.Generic;
using UnityEngine;

public class AnnouncementViewList : MonoBehaviour {

	[SerializeField]
	private List<GameObject> announcementPrefabs = new List<GameObject>();

	public List<GameObject> AnnouncementPrefabs { get { return announcementPrefabs; } }
}
