/*
 * Tracks tutorial progress, where each sequence is a numbered series of steps read from the
 * TutorialSequence table into a dictionary keyed by sequence and step. A TutorialEvent carrying a
 * string is a trigger name that may start or advance a step. One carrying an object array instead
 * updates the TutorialView counters and values. Triggers that arrive before the park is entered
 * are queued and replayed one second after ParkEntered. Progress is kept as whole finished
 * sequences plus finished sequence and step pairs, saved after every finished step. Load builds
 * the database, which GetTutorial and the trigger lookups need, then restores saved progress.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Evrivik.RCTM;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.DeLorean;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.SaveManager;
using Evrivik.RCTM.Analytic;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Social;
using Copper.Module.ViewManagerSystem;
using Copper.Utils;
using Evrivik.RCTM.Views;

public class TutorialManager : IEventObserver {

	/// <summary>
	/// Static and shared; 0 means no sequence is running, which IsInSequence reports.
	/// </summary>
	public static int currentSequence = 0;
	public TutorialSequenceData currentTuto;

	private bool parkLoaded = false;
	/// <summary>
	/// Trigger names received before ParkEntered, replayed later in arrival order.
	/// </summary>
	private List<string> delayTriggerSequence = new List<string>();

	// Persistant data
	public List<int> finishedTutorialSeq = new List<int>();
	public List<KeyValuePair<int, int>> finishedTutorialSeqStep = new List<KeyValuePair<int, int>>(); // each item is a seq + step (tuto not done completely)

	private static TutorialManager instance;
	public static TutorialManager Instance {
		get {
			if (instance == null) {
				instance = new TutorialManager();
			}
			return instance;
		}
	}

	/// <summary>
	/// Set by LoadTutorial; SaveTutorial refuses to write until it is true.
	/// </summary>
	public bool isLoaded = false;

	/// <summary>
	/// ParkEntered later unregisters the GameStateEvent half, so that case runs only once.
	/// </summary>
	private TutorialManager() {
		EventSystem.Register(this, new System.Type[] { typeof(GameStateEvent) });
		EventSystem.Register(this, new System.Type[] { typeof(TutorialEvent) });
	}

	/// <summary>
	/// Clearing instance makes the next Instance access build a fresh, re-registered manager.
	/// </summary>
	public void Dispose() {
		EventSystem.Unregister(this, new System.Type[] { typeof(TutorialEvent), typeof(GameStateEvent) });
		instance = null;
	}

	public void Load() {
		currentSequence = 0;
		LoadTutorialDatabase();
		LoadTutorial();
	}

	// SAVE
	public void SaveTutorial() {
		// Saving before loading closes the game with a localized error instead of writing.
		if (isLoaded == false) {
			ParkManager.currentParkManager.CloseGame(Localization.Instance.GetLocalizedString("error_save_before_load"), "TutorialManager:SaveTutorial");
			return;
		}

		SaveData<TutorialManager, TutorialSaveData>.CreateSaveDataObject(this).Save();
	}

	public void LoadTutorial() {
		isLoaded = true;

		TutorialSaveData loadedTutorialSaveData = SaveData<TutorialManager, TutorialSaveData>.LoadSaveData();
		// No save yet: the in-memory lists are left as they are.
		if (loadedTutorialSaveData == null) {
			return;
		}

		bool needsDataMigration = true;
		// The list is cleared next, so a completion of sequence 1 already held in memory, such as
		// one from ForceCompleteSequence1, is captured first and restored below.
		bool wasFinished = finishedTutorialSeq.Contains(1);
		finishedTutorialSeq.Clear();
		// A save with no finishedTutorialSeq list triggers migration from the step pairs below.
		if (loadedTutorialSaveData.finishedTutorialSeq != null) {
			finishedTutorialSeq.AddRange(loadedTutorialSaveData.finishedTutorialSeq);
			needsDataMigration = false;
		}
		if (wasFinished && !finishedTutorialSeq.Contains(1)) {
			finishedTutorialSeq.Add(1);
		}

		finishedTutorialSeqStep = new List<KeyValuePair<int, int>>();
		// seq and step are parallel arrays read by the same index, so step must be at least as
		// long as seq.
		for (int i = 0, imax = loadedTutorialSaveData.seq.Length; i < imax; i++) {
			finishedTutorialSeqStep.Add(new KeyValuePair<int, int>(loadedTutorialSaveData.seq[i], loadedTutorialSaveData.step[i]));
		}

		if (needsDataMigration) {
			// Any sequence with at least one recorded step counts as finished: pairs (3,1), (3,2)
			// and (5,1) add sequences 3 and 5.
			for (int i = 0, imax = finishedTutorialSeqStep.Count; i < imax; i++) {
				int seq = finishedTutorialSeqStep[i].Key;
				if (!finishedTutorialSeq.Contains(seq)) {
					finishedTutorialSeq.Add(seq);
				}
			}
		}
	}

	public static bool IsSequence1Completed() {
		// Reloads from the save first, so the answer reflects stored progress plus a sequence 1
		// completion already in memory.
		Instance.LoadTutorial();
		return Instance.IsSequenceCompleted(1);
	}

	public static void ForceCompleteSequence1() {
		// Adds without a duplicate check and does not save.
		Instance.finishedTutorialSeq.Add(1);
	}

	/* DATABASE */
	[System.NonSerialized]
	public static Dictionary<KeyValuePair<int, int>, TutorialSequenceData> tutorialDatabase;
	public static void LoadTutorialDatabase() {
		// Rebuilt on each call; Add throws if two rows share the same sequence and step.
		tutorialDatabase = new Dictionary<KeyValuePair<int, int>, TutorialSequenceData>();
		List<TutorialSequenceData> rows = GameDataManager.GetListFromDatabase<TutorialSequenceData>("TutorialSequence");

		for (int i = 0, imax = rows.Count; i < imax; i++) {
			var tutorialData = rows[i];
			tutorialDatabase.Add(new KeyValuePair<int, int>(tutorialData.sequence, tutorialData.step), tutorialData);
		}
	}

	/// <summary>
	/// Returns null when no row exists for that pair.
	/// </summary>
	public static TutorialSequenceData GetTutorial(int seq, int step) {
		TutorialSequenceData datum;
		if (tutorialDatabase.TryGetValue(new KeyValuePair<int, int>(seq, step), out datum)) {
			return datum;
		}
		return null;
	}

	/// <summary>
	/// True if the whole sequence is finished or the exact pair was recorded.
	/// </summary>
	public bool IsStepFinised(int seq, int step) {
		if (finishedTutorialSeq.Contains(seq)) {
			return true;
		}
		for (int i = 0, imax = finishedTutorialSeqStep.Count; i < imax; i++) {
			KeyValuePair<int, int> kvp = finishedTutorialSeqStep[i];
			if (kvp.Key == seq) {
				if (finishedTutorialSeqStep[i].Value == step) {
					return true;
				}
			}
		}
		return false;
	}

	public void RemoveStep(int seq) {
		// Walks backwards so RemoveAt does not shift entries that are not yet visited.
		for (int i = finishedTutorialSeqStep.Count -1; i >= 0; i--) {
			if (finishedTutorialSeqStep[i].Key == seq) {
				finishedTutorialSeqStep.RemoveAt(i);
			}
		}
	}

	public bool IsSequenceCompleted(int seq) {
		return finishedTutorialSeq.Contains(seq);
	}

	public static TutorialSequenceData GetTutorialByTrigger(string sequenceTrigger) {
		// Returns the first matching row in dictionary enumeration order. A step 1 row starts a
		// sequence only when none is running, the sequence is not completed and the level is met.
		// Its old step records are then cleared, so a restart is not treated as partly done. Later
		// steps match only inside a running sequence and only if not yet finished.
		foreach (var tutoKP in tutorialDatabase) {
			if (tutoKP.Value.sequenceTrigger == sequenceTrigger) {
				if (tutoKP.Value.step == 1 && !Instance.IsInSequence && !Instance.IsSequenceCompleted(tutoKP.Value.sequence)) {
					// set trigger if it is first seq or not already finished else goto step
					if (tutoKP.Value.triggerLevel == 0 || Account.Instance.PlayerLevel >= tutoKP.Value.triggerLevel) {
						Instance.RemoveStep(tutoKP.Value.sequence);
						return tutoKP.Value;
					}
				}
				if (tutoKP.Value.step > 1 && Instance.IsInSequence && !Instance.IsStepFinised(tutoKP.Value.sequence, tutoKP.Value.step)) {
					return tutoKP.Value;
				}
			}
		}
		return null;
	}

	public static TutorialSequenceData GetNextStep(TutorialSequenceData tuto) {
		TutorialSequenceData datum = null;

		// Example: a step 4 row with WaitTestCoaster jumps to step 7. SkipNextVideoForLowDevices
		// jumps two steps only when FPSGuard disallows video ads.
		if (tuto.triggerId == "WaitTestCoaster") {
			datum = TutorialManager.GetTutorial(tuto.sequence, tuto.step + 3);
		} else if (tuto.triggerId == "SkipNextVideoForLowDevices" && !FPSGuard.Instance.ShouldAllowVideoAds) {
			datum = TutorialManager.GetTutorial(tuto.sequence, tuto.step + 2);
		} else {
			datum = TutorialManager.GetTutorial(tuto.sequence, tuto.step + 1);
		}
		// A next row with its own trigger is not returned, because it must wait for that trigger
		// in TriggerSequence.
		if (datum != null) {
			if (datum.sequenceTrigger == null || datum.sequenceTrigger == string.Empty) {
				return datum;
			}
		}
		return null;
	}

	/// <summary>
	/// IsInStep means a step is on screen; IsInSequence can stay true between steps, while
	/// currentTuto is null.
	/// </summary>
	public bool IsInStep {
		get { return (currentTuto != null); }
	}

	public bool IsInSequence {
		get { return (currentSequence != 0); }
	}

	public void HandleEvent(System.IComparable gameEvent, object data) {
		if (gameEvent is GameStateEvent) {
			GameStateEvent command = (GameStateEvent)gameEvent;
			switch (command) {
				// Unregistering makes this run once; the replay then happens after a one second
				// wait.
				case GameStateEvent.ParkEntered:
					EventSystem.Unregister(this, new System.Type[] { typeof(GameStateEvent) });
					parkLoaded = true;
					CoroutineRunner.RunCoroutine(DelayTriggerSequence());
					break;
			}
		}

		if (gameEvent is TutorialEvent) {
			// Array data is a name followed by an optional value; the casts throw if the value has
			// a different type.
			if (data is object[]) {
				object[] eventData = (object[])data;
				string eventName = (string)eventData[0];
				switch (eventName) {
					case "LastDestinationPosition":
						TutorialView.LastDestinationPosition = (Vector3)eventData[1];
						break;
					case "LastHoldEntity":
						TutorialView.LastHoldEntity = (ParkEntity)eventData[1];
						break;
					case "IsPlacementValid":
						TutorialView.IsPlacementValid = (bool)eventData[1];
						break;
					case "LastTapEntity":
						TutorialView.LastTapEntity = (ParkEntity)eventData[1];
						break;
					case "MoveCamera":
						TutorialView.needMoveCamera++;
						break;
					case "ZoomCamera":
						TutorialView.needZoomCamera++;
						break;
					case "RotateCamera":
						TutorialView.needRotateCamera++;
						break;
					case "ChangeNodePosition":
						TutorialView.coasterChangeCounter++;
						break;
					case "ChangeNodeAngle":
						TutorialView.coasterChangeCounter++;
						TutorialView.coasterChangeNodeAngle++;
						break;
					case "ChangeNodeHeight":
						TutorialView.coasterChangeCounter++;
						TutorialView.coasterChangeNodeHeight++;
						break;
					case "CoasterInsertMenu":
						TutorialView.coasterInsertMenu++;
						break;
					case "CoasterValidateCoaster":
						TutorialView.coasterValidateCoaster++;
						break;
					case "CoasterTestCoaster":
						TutorialView.coasterTestCoaster++;
						break;
					case "CoasterTooLongCoaster":
						TutorialView.coasterTooLongCoaster = (bool)eventData[1];
						break;
					case "CoasterTrackIsClosed":
						TutorialView.coasterTrackIsClosed = (bool)eventData[1];
						break;
					case "CoasterExitCoaster":
						TutorialView.coasterExitCoaster++;
						break;
				}

			} else {
				// String data is a trigger name.
				if (parkLoaded) {
					TriggerSequence((string)data);
				} else {
					delayTriggerSequence.Add((string)data);
				}
			}
		}
	}

	/// <summary>
	/// WaitForSeconds uses scaled time.
	/// </summary>
	public IEnumerator DelayTriggerSequence() {
		// wait to be sure the views are added
		yield return new WaitForSeconds(1f);
		for (int i = 0, imax = delayTriggerSequence.Count; i < imax; i++) {
			TriggerSequence(delayTriggerSequence[i]);
		}
		delayTriggerSequence.Clear();
	}

	private void TriggerSequence(string sequenceTrigger) {
		TutorialSequenceData datum = GetTutorialByTrigger(sequenceTrigger);
		if (datum != null) {
			if (datum.triggerLevel == 0 || Account.Instance.PlayerLevel >= datum.triggerLevel) {
				// When the triggered row is the step right after the current one, the current step
				// is finished first. If that next row has its own trigger, GetNextStep returns
				// null. With no celebration effect playing, RunStep(null) then clears currentTuto,
				// letting the check below start the triggered row.
				if (currentTuto != null && currentTuto.step + 1 == datum.step) {
					// end current step
					FinishStep();
				}

				if (currentTuto == null) {
					RunStepAfterAllSet(datum);
				}
			}
		}


		// These flags update on every call, whether or not a row matched.
		if (sequenceTrigger == "NodeSelected") {
			TutorialView.lastNodeSelected = false;
		}
		if (sequenceTrigger == "LastNodeSelected") {
			TutorialView.lastNodeSelected = true;
		}
	}

	public bool IsBeginning() {
		if (currentTuto != null) {
			if (currentTuto.sequence == 1 && currentTuto.step == 1) {
				return true;
			}
		}
		return false;
	}

	// TUTORIAL STEP
	public void RunStep(TutorialSequenceData tuto) {
		// Passing null clears the current step but leaves currentSequence unchanged.
		currentTuto = tuto;
		if (currentTuto != null) {
			currentSequence = currentTuto.sequence;

			if (currentTuto.logOnStart != null && currentTuto.logOnStart != string.Empty) {
				AnalyticsWrapper.SendEvent(AnalyticsConstants.GetDeltaDnaAnalyticFormat(currentTuto.logOnStart));
			}

			ViewManager.Instance.AddView((int)ViewID.Tutorial, currentTuto);
		}
	}

	/// <summary>
	/// Needs currentTuto to be set. A sequence counts as complete once its highest step number in
	/// the database is finished: with steps 1 to 5, finishing step 5 completes it. Skipping also
	/// records every later step of the sequence.
	/// </summary>
	public void FinishStep(bool skip = false) {
		if (ViewManager.Instance.IsActiveView((int)ViewID.Tutorial)) {
			TutorialView tutoView = Object.FindObjectOfType<TutorialView>();
			if (tutoView) {
				tutoView.isInView = false;
			}
		}

		finishedTutorialSeqStep.Add(new KeyValuePair<int, int>(currentTuto.sequence, currentTuto.step));

		// add all next steps of current seq
		if (skip) {
			foreach (KeyValuePair<KeyValuePair<int, int>, TutorialSequenceData> stepKV in tutorialDatabase) {
				if (stepKV.Key.Key == currentTuto.sequence) {
					if (stepKV.Key.Value > currentTuto.step) {
						finishedTutorialSeqStep.Add(new KeyValuePair<int, int>(stepKV.Key.Key, stepKV.Key.Value));
					}
				}
			}
		}

		int maxStep = 1;
		foreach (KeyValuePair<KeyValuePair<int, int>, TutorialSequenceData> stepKV in tutorialDatabase) {
			if (stepKV.Key.Key == currentTuto.sequence) {
				if (stepKV.Key.Value > maxStep) {
					maxStep = stepKV.Key.Value;
				}
			}
		}

		if (IsStepFinised(currentTuto.sequence, maxStep)) {
			finishedTutorialSeq.Add(currentTuto.sequence);
		}

		SaveData<TutorialManager, TutorialSaveData>.CreateSaveDataObject(this).Save();

		if (skip || IsSequenceCompleted(currentTuto.sequence)) {
			Shop.Instance.UpdateStarterPack();
			currentSequence = 0;
			// Sends the completion as a TutorialEvent with a string such as Sequence8, which
			// HandleEvent here treats as a trigger name for later sequences.
			EventSystem.Dispatch<TutorialEvent>(TutorialEvent.Tutorial, "Sequence" + currentTuto.sequence);
		}

		// Analytics
		if (skip) {
			AnalyticsWrapper.SendEvent(AnalyticsConstants.TutoSkipEventName, new Dictionary<string, object> {
				{ "sequence", currentTuto.sequence },
				{ "step", currentTuto.step },
			});

			// On skip, completion logs are sent for the current step and every later step of the
			// sequence.
			foreach (KeyValuePair<KeyValuePair<int, int>, TutorialSequenceData> stepKV in tutorialDatabase) {
				if (stepKV.Key.Key == currentTuto.sequence) {// it's current sequence
					if (stepKV.Key.Value >= currentTuto.step) {
						string logOnComplete = stepKV.Value.logOnComplete;
						if (logOnComplete != null && logOnComplete != string.Empty) {
							AnalyticsWrapper.SendEvent(AnalyticsConstants.GetDeltaDnaAnalyticFormat(stepKV.Value.logOnComplete));
						}
					}
				}
			}
		} else {
			string logOnComplete = currentTuto.logOnComplete;
			if (logOnComplete != null && logOnComplete != string.Empty) {
				AnalyticsWrapper.SendEvent(AnalyticsConstants.GetDeltaDnaAnalyticFormat(currentTuto.logOnComplete));
			}
		}

		TutorialManager.RefreshMainHud();

		if (skip) {
			// remove the last view if open
			if (ViewManager.Instance.IsActiveView((int)ViewID.Tutorial)) {
				ViewManager.Instance.RemoveView((int)ViewID.Tutorial);
			}

			// Open pack when skip
			if (currentTuto.sequence == 1 &&
				currentTuto.step < 6) {
				CardPack pack = new CardPack();
				pack.Generate(CardPack.GetCardPackOfPackId("Pack_Tutorial_01"));
				pack.OpenPack();

				CardInventory.Instance.StartOpenPackCeremony(pack);

				System.DateTime? time = TimeManager.Instance.GetDateTime();
				if (time != null) {
					Account.Instance.LastDailyRewardDateTime = time;
					Account.Instance.LastVideoRewardDateTime = time;
				} else {
					Account.Instance.LastDailyRewardDateTime = System.DateTime.MinValue;
					Account.Instance.LastVideoRewardDateTime = System.DateTime.MinValue;
				}
			} else if (currentTuto.sequence == 8 &&
				currentTuto.step < 5) {
				TutorialView.GivePackTutorial07();
			} else if (currentTuto.sequence == 24 &&
				currentTuto.step < 2) {
				TutorialView.GivePackTutorial09();
			}
			// Ends the tutorial step without running a next one; currentSequence was already reset
			// above.
			currentTuto = null;
		} else {
			RunNextStep();
		}
	}

	public static void RefreshMainHud() {
		var view = ViewManager.Instance.GetStayAliveView<MainHUDView>((int)ViewID.MainHUDView);
		if (view) {
			// Reapplies the HUD's last command so it redraws for the new tutorial state.
			view.SetMainHUDViewType(view.lastCommand);
		}
	}

	private void RunNextStep() {
		// remove the last view if open
		if (ViewManager.Instance.IsActiveView((int)ViewID.Tutorial)) {
			// Closes the old view before the next step opens its own.
			ViewManager.Instance.RemoveView((int)ViewID.Tutorial);
		}

		RunStepAfterAllSet(GetNextStep(currentTuto));
	}

	public void RunStepAfterAllSet(TutorialSequenceData tuto) {
		// While a celebration effect plays, the step is deferred to a coroutine, so currentTuto
		// keeps its old value until then.
		if (CelebrationManager.celebrationFXManager.IsPlayingVFX()) {
			CoroutineRunner.RunCoroutine(DelayedRunStep(tuto));
			return;
		}
		RunStep(tuto);
	}

	private IEnumerator DelayedRunStep(TutorialSequenceData tuto) {
		// Checks again because the effect may have ended before the coroutine started. It resets
		// the grayed block on an open tutorial view, then polls once per frame.
		if (CelebrationManager.celebrationFXManager.IsPlayingVFX()) {
			if (ViewManager.Instance.IsActiveView((int)ViewID.Tutorial)) {
				Object.FindObjectOfType<TutorialView>().ResetBlockGrayed();
			}
			while (CelebrationManager.celebrationFXManager.IsPlayingVFX()) {
				yield return null;
			}
		}
		RunStep(tuto);
	}
}
