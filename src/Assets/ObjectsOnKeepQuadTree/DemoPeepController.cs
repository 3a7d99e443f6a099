/*
 * Spawns demo peeps from prefab lists in a DemoPeepVariations asset and keeps each one wandering
 * the level. The constructor loads the asset and stores the settings. SpawnUntilMax then starts a
 * coroutine that instantiates one peep per delay under a shared container object, and each peep
 * chains DOTween moves to random points. Dispose stops the spawning coroutine and the tweens that
 * keep peeps moving.
 */
using System;
using System.Collections;
using Copper.Utils;
using DG.Tweening;
using Evrivik.RCTM.Data;
using UnityEngine;

public class DemoPeepController
{
	public enum Variation
	{
		A,
		B
	}

	private DemoPeepVariations peepVariations;

	private DemoPeepController.Variation peepVariation;

	private int maxPeeps;

	private int worldScale;

	private GameObject peepContainer;

	private IEnumerator peepSpawner;

	public DemoPeepController(DemoPeepController.Variation peepVar, int maxPeeps, int worldScale)
	{
		// The asset must sit in a Resources folder under this name, because Resources.Load returns
		// null when nothing matches.
		this.peepVariations = Resources.Load<DemoPeepVariations>("DemoPeepVariations");
		this.peepVariation = peepVar;
		this.maxPeeps = maxPeeps;
		this.worldScale = worldScale;
	}

	public void SpawnUntilMax(float spawnDelay)
	{
		this.peepContainer = new GameObject("peepContainer");
		this.peepContainer.transform.position = Vector3.zero;
		this.peepSpawner = this.SpawnPeeps(spawnDelay);
		CoroutineRunner.RunCoroutine(this.peepSpawner);
	}

	private IEnumerator SpawnPeeps(float spawnDelay)
	{
		int peepsSpawned = 0;
		WaitForSeconds waitForSecondsInstance = new WaitForSeconds(spawnDelay);
		// The wait comes before each spawn, so the first peep appears after one delay and exactly
		// maxPeeps peeps are made; a zero or negative maxPeeps spawns none. One WaitForSeconds
		// instance is reused on every pass.
		while (peepsSpawned < this.maxPeeps)
		{
			yield return waitForSecondsInstance;
			this.SpawnPeeps();
			peepsSpawned++;
		}
		yield break;
	}

	private void SpawnPeeps()
	{
		// If A is selected but its list is empty, the field switches to B for good, so later
		// spawns also use B.
		if (this.peepVariation == DemoPeepController.Variation.A && this.peepVariations.peepVariationA.Count == 0)
		{
			this.peepVariation = DemoPeepController.Variation.B;
		}
		GameObject original;
		if (this.peepVariation == DemoPeepController.Variation.A)
		{
			original = this.peepVariations.peepVariationA[UnityEngine.Random.Range(0, this.peepVariations.peepVariationA.Count)];
		}
		else
		{
			original = this.peepVariations.peepVariationB[UnityEngine.Random.Range(0, this.peepVariations.peepVariationB.Count)];
		}
		GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(original);
		gameObject.transform.parent = this.peepContainer.transform;
		gameObject.transform.position = Vector3.zero;
		this.MovePeepToRandomPosition(gameObject);
	}

	private void MovePeepToRandomPosition(GameObject peep)
	{
		// Integer math: a level width of 64 gives 32, times worldScale. With worldScale 2,
		// Random.Range (max exclusive) picks X and Z in [-64, 64).
		int halfRange = Settings.Instance.UserSettingsData.GetLevelWidth() / 2 * this.worldScale;
		int randomX = UnityEngine.Random.Range(halfRange * -1, halfRange);
		int randomZ = UnityEngine.Random.Range(halfRange * -1, halfRange);
		Vector3 targetPosition = new Vector3((float)randomX, 0f, (float)randomZ);
		// Rescales the offset to the random point so that each leg is 4 * worldScale long in the
		// picked direction. Example: worldScale 2, peep at origin, pick (30, 0, 40): distance 50,
		// factor 4 / 25 = 0.16, target (4.8, 0, 6.4), which is 8 units away.
		targetPosition = (targetPosition - peep.transform.position) * (4f / (Vector3.Distance(peep.transform.position, targetPosition) / (float)this.worldScale)) + peep.transform.position;
		// The duration is distance / worldScale, which after the rescale is 4 seconds. OnComplete
		// starts the next leg, so movement continues until the tween is killed.
		peep.transform.DOMove(targetPosition, Vector3.Distance(peep.transform.position, targetPosition) / (float)this.worldScale, false).OnComplete(delegate()
		{
			this.MovePeepToRandomPosition(peep);
		});
	}

	public void Dispose()
	{
		if (this.peepSpawner != null)
		{
			CoroutineRunner.StopCoroutine(this.peepSpawner);
		}
		// KillAll stops every active DOTween tween, not only peep moves, which also ends the
		// OnComplete chains.
		DOTween.KillAll(false);
		this.peepContainer = null;
		this.peepVariations = null;
	}
}
