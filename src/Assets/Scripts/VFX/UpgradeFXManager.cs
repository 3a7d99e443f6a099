/*
 * Throttles upgrade particle effects so at most ten play at once, queuing the rest together with
 * their park entity components. Adding the first entity starts a cycle that runs after one second
 * and then every 4.5 seconds. Each wave drops destroyed systems from the playing list, starts
 * queued systems into the free places and notifies their components. The cycle stops once nothing
 * plays or waits, and the next addition restarts it.
 */
using System.Collections;
using System.Collections.Generic;
using Copper.Utils;
using UnityEngine;

public class UpgradeFXManager : MonoBehaviour
{
	private const int maxSimultaneousPlaiyinVFX = 10;

	private WaitForSeconds cycleDuration = new WaitForSeconds(4.5f);
	private WaitForSeconds firstCycleWait = new WaitForSeconds(1.0f);

	private List<ParticleSystem> playingVFXEntities = new List<ParticleSystem>();
	private Queue<ParticleSystem> waitingVFXEntities = new Queue<ParticleSystem>();
	public Dictionary<ParticleSystem, ParkEntityComponent> waitingDico = new Dictionary<ParticleSystem,ParkEntityComponent>();

	bool isActive = false;


	private static UpgradeFXManager instance;
	/// <summary>
	/// Created lazily on a new GameObject named UpgradeFXManager the first time it is read.
	/// </summary>
	public static UpgradeFXManager Instance
	{
		get
		{
			// If we don't have an instance yet
			if (instance == null)
			{
				// Create one on the fly
				var container = Instantiate(new GameObject());
				container.name = "UpgradeFXManager";

				instance = container.AddComponent(typeof(UpgradeFXManager)) as UpgradeFXManager;
			}

			return instance;
		}
	}

	public void AddUpgradedEntity(ParticleSystem system, ParkEntityComponent component)
	{
		if (playingVFXEntities.Count < maxSimultaneousPlaiyinVFX) {
			playingVFXEntities.Add(system);
			system.Play();
			component.StartingUpgradeVFX();
		}
		else {
			// Adding a system that is still waiting makes Dictionary.Add throw.
			waitingDico.Add(system, component);
			waitingVFXEntities.Enqueue(system);
		}
		if (!isActive) {
			isActive = true;
			CoroutineRunner.RunCoroutine(WaitForFirstCycle());
		}

	}

	IEnumerator WaitForNextCycle()
	{
		yield return cycleDuration;

		SwitchFXWave ();
	}

	IEnumerator WaitForFirstCycle()
	{
		yield return firstCycleWait;

		SwitchFXWave ();
	}
	private void SwitchFXWave() {
		List<ParticleSystem> stillPlayingVFXEntities = new List<ParticleSystem>();
		// Only destroyed systems, which compare equal to null, leave the playing list; a finished
		// but living system keeps its place.
		for (int i = 0; i < playingVFXEntities.Count; i++) {
			if (playingVFXEntities [i] != null) {
				stillPlayingVFXEntities.Add (playingVFXEntities [i]);
			}
		}

		playingVFXEntities = stillPlayingVFXEntities;

		int maxAmountToFire = maxSimultaneousPlaiyinVFX - playingVFXEntities.Count;
		while (maxAmountToFire > 0 && waitingVFXEntities.Count > 0) {
			ParticleSystem system = waitingVFXEntities.Dequeue ();
			// Destroyed queued systems are skipped without using a free place.
			if (system != null) {
				system.Play ();
				waitingDico [system].StartingUpgradeVFX ();
				waitingDico.Remove (system);
				playingVFXEntities.Add (system);
				maxAmountToFire--;
			}
		}
		if (playingVFXEntities.Count == 0 && waitingVFXEntities.Count == 0) {
			isActive = false;
		}
		else {
			CoroutineRunner.RunCoroutine(WaitForNextCycle());
		}
	}
}
