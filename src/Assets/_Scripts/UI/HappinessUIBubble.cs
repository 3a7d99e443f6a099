/*
 * Every three seconds, refreshes three satisfaction sliders from park-wide peep averages supplied
 * by the simulation. Because updateTime starts at 3, the first frame with a non-zero delta
 * refreshes immediately.
 */
using UnityEngine;
using UnityEngine.UI;
using Evrivik;
using Evrivik.RCTM.AI;

public class HappinessUIBubble : BasicUIBubble {
	
	[SerializeField]
	private Slider funStat;
	[SerializeField]
	private Slider satietyStat;
	[SerializeField]
	private Slider hygieneStat;

	private float updateTime = 3f;
	
	public void Update() {
		updateTime += Time.deltaTime;
		if (updateTime > 3f) {
			if (ParkManager.currentPark != null && ParkManager.currentPark.PeepSpawner != null) {
				float fun, hygiene, satiety;
				SimulationManager.Instance.GetAllPeepsSatisfactionStats(out fun, out hygiene, out satiety);
				// Stats are divided by 100, so they are taken as 0–100 values; for example, fun 75
				// puts the slider at 0.75 of its range.
				funStat.normalizedValue = fun / 100;
				hygieneStat.normalizedValue = hygiene / 100;
				satietyStat.normalizedValue = satiety / 100;
			}

			// The timer resets even when no park exists, so the next attempt waits another three
			// seconds.
			updateTime = 0f;
		}

	}


}
