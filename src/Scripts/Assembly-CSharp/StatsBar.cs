/*
 * Holds references to a stat's icon, name and value text.
 */
using UnityEngine;
using UnityEngine.UI;

public class StatsBar : MonoBehaviour {

	[SerializeField]
	private Image icon;
	[SerializeField]
	private Text statName;
	[SerializeField]
	private Text statValue;
}
