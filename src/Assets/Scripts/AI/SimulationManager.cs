/*
 * Runs the park's economy and visitor simulation as a lazily created singleton. It totals park
 * value and capacity from placed entities and derives an entrance price and storage from them. A
 * background thread then steps pooled virtual visitors through a copy of the park entities to
 * estimate satisfaction, visitor count, generation rate and per-entity cash flow. Results are
 * published into a shared PresimulationResults object, and readers move the live values from
 * initial toward final values as time passes. A coroutine interrupts any running thread,
 * recomputes values, starts the thread, waits for it, then saves and schedules push notifications.
 */
using UnityEngine;
using System.Collections.Generic;
using Evrivik.RCTM.ParkEditor;
using System;
using Evrivik.RCTM.GameState;
using System.Diagnostics;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.AI.Peeps;
using Evrivik.RCTM.GeneratedEnums;
using System.Collections;
using Copper.Utils;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Achievements;
using Evrivik.RCTM.SaveManager;
using Evrivik.RCTM.DeLorean;
using System.Threading;
using System.Linq;
using Evrivik.RCTM.Social;

namespace Evrivik.RCTM.AI
{
    /// <summary>
    /// Registers for park editor and game state events when constructed; Dispose and the finalizer
    /// both unregister.
    /// </summary>
    public class SimulationManager : IEventObserver
	{
		//Patterns
		private static SimulationManager instance = null;

		/// <summary>
		/// One sample of the visitor curve: a count and its time in simulated seconds from the
		/// start of a run.
		/// </summary>
		public struct AmountOfPeepsPoint
		{
			public float timeInSeconds;
			public int amountOfPeeps;

			public AmountOfPeepsPoint(int amount, float time)
			{
				timeInSeconds = time;
				amountOfPeeps = amount;
			}
		}

		/// <summary>
		/// Initialize sets Initializing, the coroutine sets Running, and the thread sets Finished
		/// only after an uninterrupted run; IsSimulationProcessDone turns Finished back into Idle.
		/// </summary>
		public enum SimulationThreadStatus : int
		{
			Idle = 0, Initializing, Running, Finished, Canceled
		}

		/// <summary>
		/// Starting values, target values and change rates for the interpolated stats; readers lock
		/// on the instance, and a finished run swaps in a new instance under the old one's lock.
		/// </summary>
		public class PresimulationResults
		{
			public float presimulationPeepsInTheParkInitialValue;
			public float presimulationPeepsInTheParkFinalValue;

			public float presimulationSatisfactionInitialValue;
			public float presimulationFunSatisfactionInitialValue;
			public float presimulationHygieneSatisfactionInitialValue;

			public float presimulationSatisfactionFinalValue;
			public float presimulationFunSatisfactionFinalValue;
			public float presimulationHygieneSatisfactionFinalValue;
			public float presimulationSatietySatisfactionFinalValue;
			/// <summary>
			/// Unlike the other values, initial satiety defaults to 100 rather than 0.
			/// </summary>
			public float presimulationSatietySatisfactionInitialValue = 100f;

			public float peepSatisfactionChangeRate = 1f;
			public float peepFunSatisfactionChangeRate = 1f;
			public float peepHygieneSatisfactionChangeRate = 1f;
			public float peepSatietySatisfactionChangeRate = 1f;

			public float peepAmountChangeRate = 1f;

			/// <summary>
			/// Arrivals per hour; RunPresimulationCalculations divides it by 3600 for a per-second
			/// rate and multiplies it by the run length in hours.
			/// </summary>
			public float peepGeneration = 50f;
		}

		/// <summary>
		/// Shared by the main-thread coroutine and the simulation thread and read or written only
		/// under its own lock; interrupt asks the thread loop to stop at its next iteration.
		/// </summary>
		private class ThreadControl
		{
			public bool interrupt;
			public SimulationThreadStatus status;
			public bool stepByStep = true;
		}
		/// <summary>
		/// Snapshot of one round's progress; the copy constructor duplicates every field, so a
		/// snapshot shares no state with its source.
		/// </summary>
		public class PresimPartialResults
		{
			public int newPeepsInRoundAmount;
			public int totalPeepsInParkAmount;
			public int peepsThatLeftAmount;
			public float elapsedTime;
			public int roundNumber;
			public float currentSatisfaction;
			public bool isRoundDone;
			public bool stepByStep = true;

			public PresimPartialResults()
			{
			}
			public PresimPartialResults(PresimPartialResults copy)
			{
				newPeepsInRoundAmount = copy.newPeepsInRoundAmount;
				totalPeepsInParkAmount = copy.totalPeepsInParkAmount;
				peepsThatLeftAmount = copy.peepsThatLeftAmount;
				elapsedTime = copy.elapsedTime;
				roundNumber = copy.roundNumber;
				currentSatisfaction = copy.currentSatisfaction;
				isRoundDone = copy.isRoundDone;
				stepByStep = copy.stepByStep;
			}

			/// <summary>
			/// Restores the constructed state, including stepByStep back to true.
			/// </summary>
			public void Reset()
			{
				newPeepsInRoundAmount = 0;
				totalPeepsInParkAmount = 0;
				peepsThatLeftAmount = 0;
				elapsedTime = 0;
				roundNumber = 0;
				currentSatisfaction = 0;
				isRoundDone = false;
				stepByStep = true;
			}
		}

		//Presimulation values
		protected const float DefaultTimeForPresimulations = 4f;
		/// <summary>
		/// A run is split into this many equal intervals; curve sample times in LoadDataBaseData
		/// and LoadSimulation are derived from it.
		/// </summary>
		protected const int NumberOfIntervalsForCurves = 8;
		/// <summary>
		/// Pool of virtual actors created for each run in RunPresimulationCalculations and reset
		/// and dropped when the thread ends.
		/// </summary>
		protected VirtualPeepsPool virtualPeepsForProcessing;
		protected float currentPresimulationGenerationRate;
		/// <summary>
		/// Actors currently inside the simulated park; this list and the next one exist only while
		/// a run is in progress.
		/// </summary>
		protected List<Actor> presimulationpeepsInThePark;
		protected List<Actor> presimulationPeepsOutOfThePark;
		protected int lastPeepEnteredIndex;
		protected Thread preSimThread;
		/// <summary>
		/// Game time used as the origin for interpolating live values; it is set when a run starts
		/// and again when a run completes.
		/// </summary>
		protected DateTime? timeForLastSimulation;

		/// <summary>
		/// Per-card-type copy of the park entities taken at the start of each run; the thread
		/// writes statistics onto these copies and then copies them onto live entities with the
		/// same unique id.
		/// </summary>
		protected Dictionary<CardTypeEnum,List<ParkEntity>> EntitiesForPresimulation = new Dictionary<CardTypeEnum, List<ParkEntity>>();
		protected PresimulationResults presimulationResults = new PresimulationResults();
		private ThreadControl threadControl = new ThreadControl();

		public bool shouldStartSimulationOnParkLoad = false;

		/// <summary>
		/// These defaults (4 hours, 14400 seconds, 0.5 hours) are replaced by LoadDataBaseData in
		/// the constructor.
		/// </summary>
		protected float timeForPresimulations = DefaultTimeForPresimulations;
		protected float timeForPresimulationsInSeconds = 14400f;
		protected int basePeepSimulAmount = 200;
		protected float intervalDurationForCurvesCalculation = 0.5f;

		private Stopwatch presimStopwatch;

		//Dynamic values

		protected float peepsInThePark;

		/// <summary>
		/// Actor objects that left during the last run, divided by the run length in hours.
		/// </summary>
		protected float PeepsLeavingParkPerHour;

		protected List<AmountOfPeepsPoint> amountOfPeepsCurve = new List<AmountOfPeepsPoint>();

		/// <summary>
		/// Live satisfaction values on a 0 to 100 scale; UpdatePeepSatisfactionVariation clamps
		/// them to that range on each call.
		/// </summary>
		private float peepSatisfaction = 50f;
		private float peepFunSatisfaction = 50f;
		private float peepHygieneSatisfaction = 50f;
		private float peepSatietySatisfaction = 50f;

		private float parkValue;
		private int parkCapacity;
		private int parkEntranceStorage;
		private float parkEntranceStorageToCollect;
		private float parkEntranceDefaultPrice;
		private float parkValueFromItemsPlaced;

		private float revenuePerHourMax;
		private float revenuePerHourMin;
		private float totalValueMax;
		private float totalValueMin;

		int maxPeepsAllowedToSpawn = 50;

		public bool isLoaded = false;
		public bool isNewPark = false;

		#region Pre-simulation multi-step-flow variables
		/// <summary>
		/// Spawn settings copied on the main thread before the thread starts, so the thread works
		/// with fixed values for the whole run.
		/// </summary>
		private float presimMaxPeepGenerationRate;
		private float presimBasePeepGenerationRate;
		private float presimGenerationRatio;
		private float presimNotInRideFactor;
		private float presimEntranceBonus;
		#endregion

		//Methods
		private SimulationManager()
		{
			// LoadDataBaseData must run before LoadSimulation, which uses timeForPresimulations to
			// time the loaded curve points.
			EventSystem.Register(this, typeof(ParkEditorEvent), typeof(GameStateEvent));
			parkValue = 1f;
			LoadDataBaseData();
			LoadSimulation();
			presimStopwatch = new System.Diagnostics.Stopwatch();
		}

		public static SimulationManager Instance
		{
			get
			{
				if(instance == null)
					instance = new SimulationManager();

				return instance;
			}
		}

		/// <summary>
		/// Clears the singleton so that the next Instance access creates and loads a fresh manager.
		/// </summary>
		public void Dispose()
		{
			EventSystem.Unregister(this, typeof(ParkEditorEvent), typeof(GameStateEvent));
			instance = null;
		}

		public PresimulationResults ResultsFromPresimulation
		{
			get
			{
				return presimulationResults;
			}
		}
		public DateTime? TimeForLastSimulation
		{
			get
			{
				return timeForLastSimulation;
			}
		}
		public int BasePeepSimulAmount
		{
			get
			{
				return basePeepSimulAmount;
			}
		}

		~SimulationManager()
		{
			EventSystem.Unregister(this, typeof(ParkEditorEvent), typeof(GameStateEvent));
		}

		/// <summary>
		/// Reads the run length in hours from the database. For example, 4 gives an interval of 4 /
		/// 8 = 0.5 h = 1800 s and a total of 14400 s. A value of 0 or less is replaced by 1 hour,
		/// giving 450 s intervals and 3600 s in total.
		/// </summary>
		protected void LoadDataBaseData()
		{
			PeepSimulationData simulationData = GameDataManager.GetInstanceFromDatabase<PeepSimulationData>("PeepSimulation");

			timeForPresimulations = simulationData.simulExtendValue;

			if(timeForPresimulations <= 0)
				timeForPresimulations = 1;

			basePeepSimulAmount = simulationData.basePeepSimulAmount;

			float tempIntervalForCurvesCalculation = timeForPresimulations / (float)NumberOfIntervalsForCurves;

			if(tempIntervalForCurvesCalculation > 0)
				intervalDurationForCurvesCalculation = tempIntervalForCurvesCalculation;

			// Converts the interval from hours to seconds.
			intervalDurationForCurvesCalculation = 3600f * intervalDurationForCurvesCalculation;

			timeForPresimulationsInSeconds = timeForPresimulations * 3600f;
		}

		public List<AmountOfPeepsPoint> AmountOfPeepsCurve
		{
			get
			{
				return amountOfPeepsCurve;
			}
		}

		public float ParkValue
		{
			get
			{
				return parkValue;
			}
		}

		public int ParkCapacity
		{
			get
			{
				return parkCapacity;
			}
		}

		/// <summary>
		/// Scales the summed capacity by the spawner's notInRideFactor, or by 1 when no spawn
		/// settings exist; for example, 200 × 0.6 gives 120. Assumes ParkManager.currentPark is
		/// set.
		/// </summary>
		public int RealParkCapacity
		{
			get
			{
				float notInRideFactor = 1;
											
				if(ParkManager.currentPark.PeepSpawner != null && ParkManager.currentPark.PeepSpawner.spawnSettings != null)
					notInRideFactor = ParkManager.currentPark.PeepSpawner.spawnSettings.notInRideFactor;

				return Mathf.RoundToInt(parkCapacity * notInRideFactor);
			}
		}

		public int ParkEntranceStorage
		{
			get
			{
				return parkEntranceStorage;
			}
		}

		/// <summary>
		/// The next collect does not necesserly reach this value.
		/// This value must be used just as reference to know at what amount it really do not pay off
		///  to not collect... And store the money!
		/// </summary>
		public float ParkEntranceStorageToCollect
		{
			get
			{
				return parkEntranceStorageToCollect;
			}
		}

		public float ParkEntranceDefaultPrice
		{
			get
			{
				return parkEntranceDefaultPrice;
			}
		}

		public float ParkValueFromItemsPlaced
		{
			get
			{
				return parkValueFromItemsPlaced;
			}
		}

		public float PeepGeneration
		{
			get
			{
				float peepGeneration;

				// Locked because the simulation thread swaps the results object when a run
				// completes.
				lock (presimulationResults)
					peepGeneration = presimulationResults.peepGeneration;
				
				return peepGeneration;
			}
		}

		/// <summary>
		/// Refreshes the interpolated values under lock(this), which RunPresimulationCalculations
		/// also takes, unless skipUpdate is set; it then returns the overall value.
		/// </summary>
		public float GetPeepsSatisfaction(bool skipUpdate = false)
		{
			lock (this)
			{
				if(!skipUpdate)
					UpdatePeepSatisfactionVariation();
			}

			return peepSatisfaction;
		}

		/// <summary>
		/// Jumps straight to the final values of the last run instead of interpolating.
		/// </summary>
		public float GetPeepsSatisfactionOnEnterPark()
		{
			lock (this)
			{
				UpdatePeepSatisfactionVariation(true);
			}

			return peepSatisfaction;
		}

		/// <summary>
		/// Returns the cached values without refreshing them and without taking a lock.
		/// </summary>
		public float GetAllPeepsSatisfactionStats(out float funSatisfaction, out float hygieneSatisfaction, out float satietySatisfaction)
		{
			funSatisfaction = peepFunSatisfaction;
			hygieneSatisfaction = peepHygieneSatisfaction;
			satietySatisfaction = peepSatietySatisfaction;

			return peepSatisfaction;
		}

		public float RevenuePerHourMax
		{
			get
			{

				return revenuePerHourMax;
			}
		}

		public float RevenuePerHourMin
		{
			get
			{
				return revenuePerHourMin;
			}
		}

		public float TotalValueMax
		{
			get
			{
				return totalValueMax;
			}
		}

		public float TotalValueMin
		{
			get
			{
				return totalValueMin;
			}
		}

		/// <summary>
		/// Moves each of the four values from its initial value toward its final value. It snaps to
		/// the final values when forced or once the converging time has passed since the last run.
		/// Otherwise each value is initial + rate × (elapsed / converging time). Because a
		/// completed run sets rate = final − initial, for initial 40, final 70 and half the
		/// converging time this gives 40 + 30 × 0.5 = 55. Nothing changes while overall
		/// satisfaction already equals its target.
		/// </summary>
		protected void UpdatePeepSatisfactionVariation(bool forceFinalValues = false)
		{
			lock (presimulationResults)
			{
				if (peepSatisfaction != presimulationResults.presimulationSatisfactionFinalValue)
				{
					ParkLoadingData loadingData = SimulationParameters.GetParkLoadingData();

					if (forceFinalValues || TimeManager.Instance.IsTimeOver(loadingData.simulationConvergingTimeInMin, timeForLastSimulation))
					{
						peepSatisfaction = presimulationResults.presimulationSatisfactionFinalValue;
						peepFunSatisfaction = presimulationResults.presimulationFunSatisfactionFinalValue;
						peepHygieneSatisfaction = presimulationResults.presimulationHygieneSatisfactionFinalValue;
						peepSatietySatisfaction = presimulationResults.presimulationSatietySatisfactionFinalValue;
					}
					else
					{
						DateTime? lastSimulationTime = timeForLastSimulation;
						float minutes = (float)TimeManager.Instance.GetDeltaTime(ref lastSimulationTime) / (loadingData.simulationConvergingTimeInMin);
						float previousValue = peepSatisfaction;
						peepSatisfaction = presimulationResults.presimulationSatisfactionInitialValue + presimulationResults.peepSatisfactionChangeRate * minutes;

						//Safety clamp to accept the target value
						if ((presimulationResults.presimulationSatisfactionFinalValue - peepSatisfaction) * (presimulationResults.presimulationSatisfactionFinalValue - previousValue) <= 0)
						{
							peepSatisfaction = presimulationResults.presimulationSatisfactionFinalValue;
						}

						previousValue = peepFunSatisfaction;
						peepFunSatisfaction = presimulationResults.presimulationFunSatisfactionInitialValue + presimulationResults.peepFunSatisfactionChangeRate * minutes;

						//Safety clamp to accept the target value
						if ((presimulationResults.presimulationFunSatisfactionFinalValue - peepFunSatisfaction) * (presimulationResults.presimulationFunSatisfactionFinalValue - previousValue) <= 0)
						{
							peepFunSatisfaction = presimulationResults.presimulationFunSatisfactionFinalValue;
						}

						previousValue = peepHygieneSatisfaction;
						peepHygieneSatisfaction = presimulationResults.presimulationHygieneSatisfactionInitialValue + presimulationResults.peepHygieneSatisfactionChangeRate * minutes;

						//Safety clamp to accept the target value
						if ((presimulationResults.presimulationHygieneSatisfactionFinalValue - peepHygieneSatisfaction) * (presimulationResults.presimulationHygieneSatisfactionFinalValue - previousValue) <= 0)
						{
							peepHygieneSatisfaction = presimulationResults.presimulationHygieneSatisfactionFinalValue;
						}

						previousValue = peepSatietySatisfaction;
						peepSatietySatisfaction = presimulationResults.presimulationSatietySatisfactionInitialValue + presimulationResults.peepSatietySatisfactionChangeRate * minutes;

						//Safety clamp to accept the target value
						if ((presimulationResults.presimulationSatietySatisfactionFinalValue - peepSatietySatisfaction) * (presimulationResults.presimulationSatietySatisfactionFinalValue - previousValue) <= 0)
						{
							peepSatietySatisfaction = presimulationResults.presimulationSatietySatisfactionFinalValue;
						}
					}
				}
				
				// Clamps every value into 0 to 100, whichever branch ran.
				peepSatisfaction = Math.Max(0, Math.Min(100, peepSatisfaction));
				peepFunSatisfaction = Math.Max(0, Math.Min(100, peepFunSatisfaction));
				peepHygieneSatisfaction = Math.Max(0, Math.Min(100, peepHygieneSatisfaction));
				peepSatietySatisfaction = Math.Max(0, Math.Min(100, peepSatietySatisfaction));
			}

			// A satisfaction of 0 starts a fresh simulation process unless a simulation thread is
			// still alive.
			if(peepSatisfaction == 0)
			{
				if (preSimThread == null || !preSimThread.IsAlive)
				{
					CoroutineRunner.RunCoroutine(StartSimulationProcess());
				}
			}
		}

		/// <summary>
		/// Recomputes value and capacity on the main thread before the thread starts, so the run
		/// sees a current parkCapacity. The achievement receives 0 while the park value sits at its
		/// floor of 1.
		/// </summary>
		public void RunSimulationCalculations()
		{
			ComputeParkValuesAndTotalCapacity();
			SocialPlatformsManager.Instance.SavePlayerBasicInfo();
			EventSystem.Dispatch<AchievementEvents>(AchievementEvents.AchievementGoal, AchievementGoalEnum.ParkValue, parkValue != 1 ? (int)parkValue : 0);
			EventSystem.Dispatch<ParkEditorEvent>(ParkEditorEvent.SimulationCalculationFinished, null);
		}

		/// <summary>
		/// Returns the truncated final visitor count of the last run, read under the results lock.
		/// </summary>
		public int GetPeepsInThePark(bool skipUpdate = false)
		{
			int returnValue;
			
			lock (presimulationResults)
			{
				returnValue = (int)presimulationResults.presimulationPeepsInTheParkFinalValue;
			}

			return returnValue;
		}

		/// <summary>
		/// Once more than one unit has passed since the last run, the result is the interpolated
		/// count, at least 1 (0.4 becomes 1). Before that, int.MaxValue is returned, which places
		/// no cap.
		/// </summary>
		public int GetPeepsMaxClampValue()
		{
			DateTime? lastSimulationTime = timeForLastSimulation;
			float deltaMinutes = (float)TimeManager.Instance.GetDeltaTime(ref lastSimulationTime) / 60f;

			return deltaMinutes > 1 ? Math.Max((int)peepsInThePark, 1) : int.MaxValue;
		}

		/// <summary>
		/// Moves the visitor count toward the last run's final count using the same formula, target
		/// snap and zero floor as the satisfaction values.
		/// </summary>
		protected void UpdatepeepsInThePark()
		{
			lock (presimulationResults)
			{
				if (peepsInThePark != presimulationResults.presimulationPeepsInTheParkFinalValue)
				{
					float targetValue = presimulationResults.presimulationPeepsInTheParkFinalValue;
					DateTime? lastSimulationTime = timeForLastSimulation;
					float deltaMinutes = (float)TimeManager.Instance.GetDeltaTime(ref lastSimulationTime) / 60f;

					float previousValue = peepsInThePark;
					peepsInThePark = presimulationResults.presimulationPeepsInTheParkInitialValue + presimulationResults.peepAmountChangeRate * deltaMinutes;

					//Safety clamp to accept the target value
					if ((targetValue - peepsInThePark) * (targetValue - previousValue) <= 0)
					{
						peepsInThePark = targetValue;
					}

					peepsInThePark = Math.Max(0,peepsInThePark);
				}
			}
		}

		/// <summary>
		/// Optimal count × (satisfaction / 100 × entrance bonus), clamped to the spawn settings'
		/// base and maximum rates. For example, 300 × (50 / 100 × 1.2) = 180, which becomes 150 if
		/// the maximum is 150.
		/// </summary>
		private float ComputePeepGeneration(double parkOptimalPeepCount, float peepSatisfaction, float entranceBonus)
		{
			double peepGeneration = parkOptimalPeepCount * (peepSatisfaction / 100f * entranceBonus);

			if (peepGeneration < presimBasePeepGenerationRate)
				peepGeneration = presimBasePeepGenerationRate;
			else if (peepGeneration > presimMaxPeepGenerationRate) {
				peepGeneration = presimMaxPeepGenerationRate;
			}

			return (float)peepGeneration;
		}

		/// <summary>
		/// Plain product in double precision, for example 500 × 0.5 × 0.8 = 200.
		/// </summary>
		public double GetParkOptimalPeepCount(int TotalCapacity, float generationRatio, float notInRideFactor)
		{
			return (double)TotalCapacity * (double)generationRatio * notInRideFactor;
		}

		/// <summary>
		/// Body of the simulation thread. It admits virtual actors at a satisfaction-driven rate
		/// and updates them until the simulated time reaches the run length or an interrupt
		/// arrives. It records the visitor curve and averages the needs of actors that leave. Only
		/// a completed run publishes results and marks the status Finished.
		/// </summary>
		protected void PresimulationCalculations()
		{
			try
			{
				// The stopwatch is locked because IsSimulationProcessDoneOrTimedOut reads it from
				// the main thread.
				lock (presimStopwatch)
				{
					presimStopwatch.Reset();
					presimStopwatch.Start();
				}

				float elapsedTime = 0f;
				bool interrupt = false;
				int peepsThatLeftInObs = 0;
				int observationCounter = 0;
				// Starts at 100, so arrivals in the first step are generated at full satisfaction.
				float averageSatisfactionOnObs = 100;
				float lastIntervalThatAPeepWentInTheParkInSeconds = 0f;
				int totalOfPeeps = 0;
				float averageSatisfactionOnTotal = 0f;
				lastPeepEnteredIndex = 0;

				double parkOptimalPeepCount = GetParkOptimalPeepCount(parkCapacity, presimGenerationRatio, presimNotInRideFactor);

				// Results are built in a private object and published only at the end, so readers
				// never see a half-finished run.
				PresimulationResults tempPresimulationResults = new PresimulationResults();

				lock (amountOfPeepsCurve)
				{
					// The curve restarts with the current live count at time 0.
					amountOfPeepsCurve.Clear();
					amountOfPeepsCurve.Add(new AmountOfPeepsPoint((int)peepsInThePark, 0));
				}

				while (elapsedTime < timeForPresimulationsInSeconds && !interrupt)
				{
					lock (threadControl)
						interrupt = threadControl.interrupt;

					if (interrupt)
						break;

					// Converts the hourly generation rate to arrivals per simulated second.
					float peepGeneration = ComputePeepGeneration(parkOptimalPeepCount, averageSatisfactionOnObs, presimEntranceBonus) / 3600f;

					if(observationCounter > 0)
					{
						lock (amountOfPeepsCurve)
						{
							// When elapsed time enters a new interval, the average in-park count
							// since the last point is appended and the accumulators are reset. For
							// example, with 1800 s intervals and one point stored, an elapsed time
							// of 1900 gives 1900 / 1800 = 1 > 0, so a point is added.
							if ((int)(elapsedTime / intervalDurationForCurvesCalculation) > amountOfPeepsCurve.Count - 1 && observationCounter != 0)
							{
								amountOfPeepsCurve.Add(new AmountOfPeepsPoint(peepsThatLeftInObs / observationCounter, elapsedTime));
								peepsThatLeftInObs = 0;
								observationCounter = 0;
							}
						}
					}

					// Arrivals due since the last admission; for example, 30 s × 0.05 per s = 1.5,
					// truncated to 1. At most one actor is admitted per iteration.
					int dequeueableAmountOfPresimPeeps = (int)((elapsedTime - lastIntervalThatAPeepWentInTheParkInSeconds) * peepGeneration);

					int parkPeepCountInLoop = presimulationpeepsInThePark.Count;

					// When the pool is empty, a random actor in the park gains one more virtual
					// instance instead; with an empty park and an empty pool the loop ends.
					if (elapsedTime == 0 || dequeueableAmountOfPresimPeeps >= 1)
					{
						Actor newActor = virtualPeepsForProcessing.GetNewActor();

						if (newActor != null)
						{
							presimulationpeepsInThePark.Add(newActor);
							lastPeepEnteredIndex++;
						}
						else
						{
							if (presimulationpeepsInThePark.Count == 0)
								break;

							int peepToDuplicateIndex = RandomNumberGenerator.Instance.Range(0, presimulationpeepsInThePark.Count);
							presimulationpeepsInThePark[peepToDuplicateIndex].AmountOfVirtualInstances += 1;
						}

						lastIntervalThatAPeepWentInTheParkInSeconds = elapsedTime;
					}
					else if(presimulationpeepsInThePark.Count == 0)
					{
						if (elapsedTime > timeForPresimulationsInSeconds)
							break;

						//Generation acceleration
						Actor newActor = virtualPeepsForProcessing.GetNewActor();

						if (newActor != null)
						{
							presimulationpeepsInThePark.Add(newActor);
							if (peepGeneration > 0)
							{
								elapsedTime = lastIntervalThatAPeepWentInTheParkInSeconds + 1 / peepGeneration;
							}
							lastIntervalThatAPeepWentInTheParkInSeconds = elapsedTime;
							lastPeepEnteredIndex++;
						}
					}

					int numberOfRemovedPeeps = 0;
					float elapsedTimeInLoop = 0;
					int deltaPeepsinParkInLoop = 0;

					// Updates every unfinished actor and sums its time weighted by its virtual
					// instances; finalized actors are collected and removed afterwards, because a
					// List cannot be modified while it is being enumerated.
					List<Actor>.Enumerator peepsInFrontThatLeftParkEnumerator = presimulationpeepsInThePark.GetEnumerator();
					
					while(peepsInFrontThatLeftParkEnumerator.MoveNext())
					{
						Actor inFrontActor = peepsInFrontThatLeftParkEnumerator.Current;

						if (!inFrontActor.Finalized)
						{
							inFrontActor.Update();

							int currentPeepInstances = inFrontActor.AmountOfVirtualInstances;

							parkPeepCountInLoop += currentPeepInstances;
							
							if (inFrontActor.VirtualElapsedTime > 0)
							{
								deltaPeepsinParkInLoop += currentPeepInstances;

								elapsedTimeInLoop += inFrontActor.VirtualElapsedTime * currentPeepInstances;
							}
						}
						else
						{
							numberOfRemovedPeeps++;

							presimulationPeepsOutOfThePark.Add(inFrontActor);
						}
					}
					
					int numberOfPeepsInThisLoopLeftTheParkButHaventFinished = 0;

					for (int currentPeepIndex = 0; currentPeepIndex < numberOfRemovedPeeps; currentPeepIndex++)
					{
						// The actors removed in this step are the last numberOfRemovedPeeps
						// entries appended to the out-of-park list.
						Actor removedActor = presimulationPeepsOutOfThePark[presimulationPeepsOutOfThePark.Count - currentPeepIndex - 1];
						presimulationpeepsInThePark.Remove(removedActor);

						int currentPeepInstances = removedActor.AmountOfVirtualInstances;

						// Needs and satisfaction are weighted by virtual instances, so an actor
						// standing for 3 instances counts three times.
						tempPresimulationResults.presimulationFunSatisfactionFinalValue += removedActor.PeepNeeds.Fun * currentPeepInstances;
						tempPresimulationResults.presimulationHygieneSatisfactionFinalValue += removedActor.PeepNeeds.Hygiene * currentPeepInstances;
						tempPresimulationResults.presimulationSatietySatisfactionFinalValue += removedActor.PeepNeeds.Satiety * currentPeepInstances;

						totalOfPeeps += currentPeepInstances;
						numberOfPeepsInThisLoopLeftTheParkButHaventFinished += currentPeepInstances;

						float removedPeepSatisfaction = removedActor.GetSatisfaction();

						averageSatisfactionOnTotal += removedPeepSatisfaction * currentPeepInstances;
						
						// Reset before returning to the pool so that reuse starts from a clean
						// actor.
						removedActor.ResetActor();
						virtualPeepsForProcessing.ReleaseActor(ref removedActor);
					}

					// The running satisfaction average of everyone who has left is refreshed only
					// in steps where someone left; it drives the next step's arrival rate.
					if (averageSatisfactionOnTotal != 0 && numberOfPeepsInThisLoopLeftTheParkButHaventFinished != 0 && totalOfPeeps > 0)
					{
						averageSatisfactionOnObs = averageSatisfactionOnTotal / totalOfPeeps;
					}

					// Advances time by the weighted time sum divided by the number of actor
					// objects. For example, one actor with 3 instances at 10 s and one with 1
					// instance at 20 s give (30 + 20) / 2 = 25 s. A step in which no actor reports
					// time does not advance the clock.
					if (deltaPeepsinParkInLoop != 0 && presimulationpeepsInThePark.Count > 0)
						elapsedTime += elapsedTimeInLoop / presimulationpeepsInThePark.Count;

					int currentPeepsInTheParkAmount = 0;
					for (int currentPeepIndex = 0, parkPeepCount = presimulationpeepsInThePark.Count; currentPeepIndex < parkPeepCount; currentPeepIndex++)
					{
						currentPeepsInTheParkAmount += presimulationpeepsInThePark[currentPeepIndex].AmountOfVirtualInstances;
					}

					// Adds the current in-park instance count to the accumulator for the current
					// curve interval.
					peepsThatLeftInObs += currentPeepsInTheParkAmount;
					observationCounter += 1;
				}

				if (!interrupt)
				{
					// Initial values are the live values as seen now, so interpolation starts from
					// what the player currently sees.
					tempPresimulationResults.presimulationSatisfactionInitialValue = peepSatisfaction;
					tempPresimulationResults.presimulationFunSatisfactionInitialValue = peepFunSatisfaction;
					tempPresimulationResults.presimulationHygieneSatisfactionInitialValue = peepHygieneSatisfaction;
					tempPresimulationResults.presimulationSatietySatisfactionInitialValue = peepSatietySatisfaction;

					//Just in case at least one peep got into the park but hadnt left it yet before the simulation ended
					if (totalOfPeeps <= 0)
					{
						tempPresimulationResults.presimulationFunSatisfactionFinalValue = 50;
						tempPresimulationResults.presimulationHygieneSatisfactionFinalValue = 50;
						tempPresimulationResults.presimulationSatietySatisfactionFinalValue = 50;

					}
					else
					{
						if (isNewPark) {
							tempPresimulationResults.presimulationFunSatisfactionFinalValue = 50;
							tempPresimulationResults.presimulationHygieneSatisfactionFinalValue = 50;
							tempPresimulationResults.presimulationSatietySatisfactionFinalValue = 50;

							isNewPark = false;
						}
						else
						{
							tempPresimulationResults.presimulationFunSatisfactionFinalValue /= totalOfPeeps;
							tempPresimulationResults.presimulationHygieneSatisfactionFinalValue /= totalOfPeeps;
							tempPresimulationResults.presimulationSatietySatisfactionFinalValue /= totalOfPeeps;
						}
					}
					
					float peepFunSatisfactionWeightTest;
					float peepHygieneSatisfactionWeightTest;
					float peepSatietySatisfactionWeightTest;
					float averageFinalSatisfactionRatioTest;
					
					// The per-need outputs become the final per-need values. The overall value is
					// then recomputed as a weighted mean using database weights. For example, fun
					// 60, hygiene 40 and satiety 80 with weights 2, 1, 1 (sum 4) give 240 / 4 =
					// 60, clamped to 0 to 100.
					Needs.CalculateNeedsSatisfaction(	tempPresimulationResults.presimulationFunSatisfactionFinalValue, 
														tempPresimulationResults.presimulationSatietySatisfactionFinalValue, 
														tempPresimulationResults.presimulationHygieneSatisfactionFinalValue,
														out peepFunSatisfactionWeightTest,
														out peepSatietySatisfactionWeightTest,
														out peepHygieneSatisfactionWeightTest,
														out averageFinalSatisfactionRatioTest);
					
					PeepSatisfactionWeightData peepSatisfactionWeightData = SimulationParameters.GetPeepSatisfactionWeightData();
					
					averageFinalSatisfactionRatioTest = ((tempPresimulationResults.presimulationFunSatisfactionFinalValue * peepSatisfactionWeightData.funSatisfactionWeight)
																							+ (tempPresimulationResults.presimulationHygieneSatisfactionFinalValue * peepSatisfactionWeightData.hygieneSatisfactionWeight)
																							+ (tempPresimulationResults.presimulationSatietySatisfactionFinalValue * peepSatisfactionWeightData.satietySatisfactionWeight))
																							/ peepSatisfactionWeightData.sumSatisfactionWeight;

					if (averageFinalSatisfactionRatioTest <= 100)
					{
						if (averageFinalSatisfactionRatioTest < 0)
							averageFinalSatisfactionRatioTest = 0;
					}
					else
						averageFinalSatisfactionRatioTest = 100;		
							

					tempPresimulationResults.presimulationFunSatisfactionFinalValue = peepFunSatisfactionWeightTest;
					tempPresimulationResults.presimulationHygieneSatisfactionFinalValue = peepHygieneSatisfactionWeightTest;
					tempPresimulationResults.presimulationSatietySatisfactionFinalValue = peepSatietySatisfactionWeightTest;
					
					tempPresimulationResults.presimulationSatisfactionFinalValue = averageFinalSatisfactionRatioTest;

					// Rates are final minus current, so adding rate × fraction of the converging
					// time reaches the target when the fraction is 1.
					tempPresimulationResults.peepSatisfactionChangeRate = tempPresimulationResults.presimulationSatisfactionFinalValue - peepSatisfaction;
					tempPresimulationResults.peepFunSatisfactionChangeRate = tempPresimulationResults.presimulationFunSatisfactionFinalValue - peepFunSatisfaction;
					tempPresimulationResults.peepHygieneSatisfactionChangeRate = tempPresimulationResults.presimulationHygieneSatisfactionFinalValue - peepHygieneSatisfaction;
					tempPresimulationResults.peepSatietySatisfactionChangeRate = tempPresimulationResults.presimulationSatietySatisfactionFinalValue - peepSatietySatisfaction;

					// The next run's arrival rate comes from the final satisfaction just computed.
					tempPresimulationResults.peepGeneration = ComputePeepGeneration(parkOptimalPeepCount, tempPresimulationResults.presimulationSatisfactionFinalValue, presimEntranceBonus);

					// The final visitor count is the last curve point.
					tempPresimulationResults.presimulationPeepsInTheParkFinalValue = amountOfPeepsCurve[amountOfPeepsCurve.Count - 1].amountOfPeeps;
					tempPresimulationResults.presimulationPeepsInTheParkInitialValue = peepsInThePark = tempPresimulationResults.presimulationPeepsInTheParkFinalValue;
					tempPresimulationResults.peepAmountChangeRate = tempPresimulationResults.presimulationPeepsInTheParkFinalValue - peepsInThePark;

					// Counts actor objects, not their virtual instances.
					PeepsLeavingParkPerHour = presimulationPeepsOutOfThePark.Count / timeForPresimulations;

					int totalEntities = EntitiesForPresimulation.Count;

					for (int currentCardType = 0; currentCardType < totalEntities; currentCardType++)
					{
						KeyValuePair<CardTypeEnum, List<ParkEntity>> cardKeyPair = EntitiesForPresimulation.ElementAt(currentCardType);
						CardTypeEnum currentCardTypeEnum = cardKeyPair.Key;

						// Props and stations get no per-entity throughput figures.
						if (currentCardTypeEnum == CardTypeEnum.Prop || currentCardTypeEnum == CardTypeEnum.Station)
							continue;

						List<ParkEntity> entitiesOfType = cardKeyPair.Value;
						
						if (entitiesOfType == null)
							continue;


						int numberOfEntitiesOfType = entitiesOfType.Count;

						for (int currentEntity = 0; currentEntity < numberOfEntitiesOfType; currentEntity++)
						{
							BasicBrick currentEntityBrick = entitiesOfType[currentEntity].construction.GetBrick<BasicBrick>();

							if (currentEntityBrick == null)
								continue;

							int capacity = 0;

							if (entitiesOfType[currentEntity].MaxCapacity(entitiesOfType[currentEntity].Level, out capacity) == false)
								continue;

							// Throughput is the smaller of capacity and demand. For example,
							// capacity 10 with 120 s per visit allows 300 per hour, while 800
							// requests over 4 hours is 200 per hour, so the result is 200. Load is
							// then 200 / 300 × 10 ≈ 6.67, cash flow is 200 × the current price,
							// and the price is 0 without a CollectableBrick.
							float maxPeepsPerHourForWalker = (capacity * 3600f) / SimulationParameters.GetTimeInEntityInSeconds(true);
							float requestsByWalkersPerHour = currentEntityBrick.NumRequestsPresimulation / timeForPresimulations;

							// clamp PeepsPerHourPresimulation to just what makes sense;
							currentEntityBrick.PeepsPerHourPresimulation = Math.Min(maxPeepsPerHourForWalker, requestsByWalkersPerHour);

							int debugAmount = 0;
							CollectableBrick collectable = entitiesOfType[currentEntity].construction.GetBrick<CollectableBrick>();
							if (collectable != null) {
								debugAmount = collectable.CurrentPrice;
							}
							currentEntityBrick.CashFlowPresimulation = currentEntityBrick.PeepsPerHourPresimulation * debugAmount;

							if (maxPeepsPerHourForWalker > 0)
								currentEntityBrick.LoadPresimulation = (currentEntityBrick.PeepsPerHourPresimulation / maxPeepsPerHourForWalker) * capacity;
							else
								currentEntityBrick.LoadPresimulation = 0;
						}
					}
					
					//Calculating revenue
					revenuePerHourMax = 0f;
					// −1 means no minimum recorded yet; it stays −1 if no entity is matched.
					revenuePerHourMin = -1f;
					// Copies results onto live entities matched by unique id while holding the
					// park entity map's lock; unlike the previous pass, this one covers every card
					// type.
					lock (ParkManager.currentPark.GetParkEntitiesMap())
					{
						for (int currentCardType = 0; currentCardType < totalEntities; currentCardType++)
						{
							KeyValuePair<CardTypeEnum, List<ParkEntity>> keyPair = EntitiesForPresimulation.ElementAt(currentCardType);
							CardTypeEnum currentCardTypeEnum = keyPair.Key;
							List<ParkEntity> entitiesForPresim = keyPair.Value;
							List<ParkEntity> entitiesInPark = ParkManager.currentPark.GetParkEntitiesByType(currentCardTypeEnum);
							int entitiesForPresimCount = entitiesForPresim.Count;
							int entitiesInParkCount = entitiesInPark.Count;

							for (int currentEntityIndex = 0; currentEntityIndex < entitiesForPresimCount; currentEntityIndex++)
							{
								// this closure can access to local variables
								ParkEntity preSimEntity = entitiesForPresim[currentEntityIndex];

								// get park entity instance for current card (by UUID)
								ParkEntity parkEntity = entitiesInPark.Find((ParkEntity ent) => ent.UniqueId == preSimEntity.UniqueId);
								if (parkEntity != null)
								{
									BasicBrick parkEntityBrick = parkEntity.construction.GetBrick<BasicBrick>();
									if (parkEntityBrick == null)
										continue;

									BasicBrick preSimEntityBrick = preSimEntity.construction.GetBrick<BasicBrick>();
									if (preSimEntityBrick == null)
										continue;

									// calculate average satisfaction for each station brick or entrance
									preSimEntityBrick.CalculateSatisfactionStat();

									// copy presimulation values to corresponding park entity
									parkEntityBrick.CopyPresimulationValues(
										preSimEntityBrick.PeepsPerHourPresimulation,
										preSimEntityBrick.NumRequestsPresimulation,
										preSimEntityBrick.CashFlowPresimulation,
										preSimEntityBrick.LoadPresimulation,
										preSimEntityBrick.AvgSatisfaction
									);


									if (preSimEntityBrick.CashFlowPresimulation > revenuePerHourMax)
										revenuePerHourMax = preSimEntityBrick.CashFlowPresimulation;

									if (preSimEntityBrick.CashFlowPresimulation < revenuePerHourMin || revenuePerHourMin == -1)
										revenuePerHourMin = preSimEntityBrick.CashFlowPresimulation;
								}
							}
						}
					}

					lock (threadControl)
					{
						// The main thread polls this status through IsSimulationProcessDone.
						threadControl.status = SimulationThreadStatus.Finished;
					}
				}

				// The pool and lists are cleaned up whether or not the run was interrupted; the
				// next run creates new ones.
				virtualPeepsForProcessing.ResetPeeps();
				virtualPeepsForProcessing = null;
				presimulationpeepsInThePark.Clear();
				presimulationPeepsOutOfThePark.Clear();
				presimulationPeepsOutOfThePark = null;
				presimulationpeepsInThePark = null;

				if (!interrupt)
				{
					lock (presimStopwatch)
					{
						presimStopwatch.Stop();
					}
					
					// The interpolation origin moves to the end of a completed run, and the new
					// results replace the old object under the old object's lock.
					timeForLastSimulation = TimeManager.Instance.GetDateTime();

					lock (presimulationResults)
					{
						presimulationResults = tempPresimulationResults;
					}
				}
			}
			catch (Exception)
			{
				virtualPeepsForProcessing.ResetPeeps();
				virtualPeepsForProcessing = null;
				presimulationpeepsInThePark.Clear();
				presimulationPeepsOutOfThePark.Clear();
				presimulationPeepsOutOfThePark = null;
				presimulationpeepsInThePark = null;
			}
		}

		public void RunReenteringCalculations()
		{
			
		}

		/// <summary>
		/// Sums placing costs into the park value, sets each entity's instance value to its default
		/// and tracks the largest and smallest of these, using −1 for "none yet". It adds up the
		/// capacities reported by MaxCapacity, then adds the value of upgraded cards and
		/// expansions. Value and capacity are floored at 1.
		/// </summary>
		protected void ComputeParkValuesAndTotalCapacity()
		{
			parkValue = 0;
			parkCapacity = 0;
			parkValueFromItemsPlaced = 0;
			
			List<ParkEntity> parkEntityList = ParkManager.currentPark.GetParkEntitiesAsList();
			List<ParkEntity>.Enumerator parkListEnumerator = parkEntityList.GetEnumerator();

			totalValueMax = 0;
			totalValueMin = -1;

			while(parkListEnumerator.MoveNext())
			{
				ParkEntity parkEntity = parkListEnumerator.Current;

				parkEntity.TotalInstanceValue = parkEntity.GetDefaultTotalValue();

				float entityValue = parkEntity.GetPlacingCost();

				parkValue += entityValue;
				parkValueFromItemsPlaced += entityValue;

				if (parkEntity.TotalInstanceValue > totalValueMax)
					totalValueMax = parkEntity.TotalInstanceValue;

				if (parkEntity.TotalInstanceValue < totalValueMin || totalValueMin == -1)
					totalValueMin = parkEntity.TotalInstanceValue;

				int maxCapacity = 0;

				if (parkEntity.MaxCapacity(parkEntity.parkEntityData.GetLevel(), out maxCapacity) == true)
					parkCapacity += maxCapacity;
			}

			parkValue += CardInventory.Instance.UpgradedCardsTotalValue;

			parkValue += ParkManager.currentParkManager.GetParkExpansionsValue();
			
			if (parkValue < 1)
				parkValue = 1;

			if (parkCapacity <= 0)
				parkCapacity = 1;


			float rootValue = SimulationParameters.GetDefaultEntranceRootValue();

			// Default entrance price is the root of the park value; for example, 10000 with a root
			// value of 4 gives 10. It is at least 1.
			float defaultPrice = Mathf.Pow(parkValue, 1f / rootValue);

			if (defaultPrice < 1)
				parkEntranceDefaultPrice = 1;
			else
				parkEntranceDefaultPrice = defaultPrice;

			ParkEntranceParametersData parkEntranceParameters = SimulationParameters.GetParkEntranceParameters();

			parkEntranceStorage = parkEntranceParameters.ParkEntranceStorageAmount;

			//raw value to be stored
			float entranceRawValue = parkEntranceDefaultPrice * parkCapacity * parkEntranceParameters.ParkEntranceTimeToFill;

			//rounded (100 base) value to be stored
			if (entranceRawValue > 1)
			{
				float module = entranceRawValue % 100;
				if (module >= 50)
					parkEntranceStorage += (int)(entranceRawValue + 100 - module);
				else
					parkEntranceStorage += (int)(entranceRawValue - module);
			}

			// The collect marker threshold is a fraction of the storage.
			parkEntranceStorageToCollect = parkEntranceStorage * parkEntranceParameters.ParkEntranceIconMarkerCollectAmountPercentage;
		}

		/// <summary>
		/// Logs an error and returns 0 when the database has no bonus entry.
		/// </summary>
		public float GetBestEntrancePriceBonusValue()
		{
			EntrancePriceBonusData data = SimulationParameters.GetBestEntrancePriceBonus();

			if (data == null)
			{
				UnityEngine.Debug.LogError("Could not find entrance price bonus information! Check simulation database values.");
				return 0;
			}
			return data.entrancePriceBonus;
		}

		public EntrancePriceBonusData GetEntrancePriceBonus()
		{
			float entranceMaximumPrice = parkEntranceDefaultPrice;

			float entranceCurrentPrice = ParkManager.currentPark.GetParkEntrance().CurrentPrice;

			// Relative deviation from the default price; for example, default 10 and current 12
			// give 0.2. The default price field is 0 until park values are computed, and in that
			// case the raw price itself is used.
			float ratio = entranceMaximumPrice == 0 ? entranceCurrentPrice : (entranceCurrentPrice - entranceMaximumPrice) / entranceMaximumPrice;

			EntrancePriceBonusData data = SimulationParameters.GetEntrancePriceBonus(ratio);

			return data;
		}

		/// <summary>
		/// Same lookup for a given price rather than the entrance's current price.
		/// </summary>
		public EntrancePriceBonusData GetEntrancePriceBonus(int price)
		{
			float entranceMaximumPrice = parkEntranceDefaultPrice;

			float entranceCurrentPrice = price;

			float ratio = entranceMaximumPrice == 0 ? entranceCurrentPrice : (entranceCurrentPrice - entranceMaximumPrice) / entranceMaximumPrice;

			EntrancePriceBonusData data = SimulationParameters.GetEntrancePriceBonus(ratio);

			return data;
		}

		/// <summary>
		/// Returns 0 when no bonus entry matches the ratio.
		/// </summary>
		public float GetEntrancePriceBonusValue()
		{
			EntrancePriceBonusData data = GetEntrancePriceBonus();

			if (data == null)
			{
				return 0;
			}
			return data.entrancePriceBonus;
		}

		/// <summary>
		/// Returns None when no bonus entry matches.
		/// </summary>
		public EntrancePriceBonusTypeEnum GetEntrancePriceBonusStatus()
		{
			EntrancePriceBonusData data = GetEntrancePriceBonus();

			EntrancePriceBonusTypeEnum ret = EntrancePriceBonusTypeEnum.None;

			if (data != null)
				ret = data.state;

			return ret;
		}

		public EntrancePriceBonusTypeEnum GetEntrancePriceBonusStatus(int price)
		{
			EntrancePriceBonusData data = GetEntrancePriceBonus(price);
			EntrancePriceBonusTypeEnum ret = EntrancePriceBonusTypeEnum.None;
			if (data != null)
				ret = data.state;

			return ret;
		}

		/// <summary>
		/// Prepares and starts a simulation thread under lock(this). It returns without starting
		/// anything when the park, spawner, settings, world or entrance block is missing; the
		/// coroutine then finds no live thread and goes on to save.
		/// </summary>
		public void RunPresimulationCalculations(bool stepByStep)
		{
			lock (this)
			{
				if (ParkManager.currentPark == null || ParkManager.currentPark.PeepSpawner == null || ParkManager.currentPark.PeepSpawner.spawnSettings == null || ParkManager.currentParkManager == null || ParkManager.currentParkManager.GetWorld() == null || ParkManager.currentParkManager.GetWorld().EntranceBlock == null)
					return;

				// Spawns 1.2 × the park's maximum visitors, capped at 1.2 × the expected arrivals
				// over the run. For example, a maximum of 100 gives 120, while 20 per hour × 4 h ×
				// 1.2 gives 96, so 96 are spawned.
				int peepsToSpawnInThisRound = (int)(ParkManager.currentPark.PeepSpawner.spawnSettings.maxPeepsInPark * 1.2);

				if(presimulationResults != null)
				{
					lock (presimulationResults)
					{
						currentPresimulationGenerationRate = presimulationResults.peepGeneration / 3600f;
						int limitByGenerationRate = (int)(presimulationResults.peepGeneration * timeForPresimulations * 1.2);
						peepsToSpawnInThisRound = Math.Min(peepsToSpawnInThisRound, limitByGenerationRate);
					}
				}

				maxPeepsAllowedToSpawn = ParkManager.currentPark.PeepSpawner.spawnSettings.maxPeepsInPark;
				// A copy is used so that the thread never touches live entities; the copy is
				// passed by ref to the spawner together with the entrance position.
				EntitiesForPresimulation = ParkManager.currentPark.CopyParkEntities();
				WorldBlock worldEntranceBlock = ParkManager.currentParkManager.GetWorld().EntranceBlock;

				//Pre-simulation hardcoded multi-step-flow numbers extraction
				presimMaxPeepGenerationRate = ParkManager.currentPark.PeepSpawner.spawnSettings.maxPeepGenerationRate;
				presimBasePeepGenerationRate = ParkManager.currentPark.PeepSpawner.spawnSettings.basePeepsGenerationRate;
				presimGenerationRatio = ParkManager.currentPark.PeepSpawner.spawnSettings.generationRatio;
				presimNotInRideFactor = ParkManager.currentPark.PeepSpawner.spawnSettings.notInRideFactor;
				presimEntranceBonus = GetEntrancePriceBonusValue();

				Vector3 entrancePosition = worldEntranceBlock.Get3DPosition();

				virtualPeepsForProcessing = ParkManager.currentPark.PeepSpawner.GenerateVirtualPeeps(peepsToSpawnInThisRound, ref EntitiesForPresimulation, ref entrancePosition);

				presimulationpeepsInThePark = new List<Actor>();
				presimulationPeepsOutOfThePark = new List<Actor>();

				// Clears any earlier interrupt before the new thread starts, so the new run is not
				// stopped at once.
				if (threadControl != null) {
					lock (threadControl) {
						threadControl.interrupt = false;
						threadControl.stepByStep = stepByStep;
					}
				}

				// Readers interpolate from the start of the run until it completes and resets this
				// time.
				timeForLastSimulation = TimeManager.Instance.GetDateTime();

				preSimThread = new Thread(PresimulationCalculations);

				if (preSimThread != null)
					preSimThread.Start();
			}
		}

		/// <summary>
		/// Saving before the data has been loaded closes the game with a localized error message
		/// instead of writing.
		/// </summary>
		public void SaveSimulation()
		{
			if(!isLoaded)
			{
				ParkManager.currentParkManager.CloseGame(Evrivik.RCTM.L10N.Localization.Instance.GetLocalizedString("error_save_before_load"), "SimulationManager:SaveSimulation");
				return;
			}

			SaveData<SimulationManager, SimulationManagerSaveData>.CreateSaveDataObject(this).Save();
		}

		/// <summary>
		/// Restores values from the save, if one exists. The saved initial values seed both the
		/// live values and the results, and curve points are re-timed evenly (with 4 hours: 0,
		/// 1800, 3600 s and so on). The live satisfaction is refreshed relative to the saved time,
		/// which can start a simulation if it comes out as 0. isLoaded is set first, so saving is
		/// allowed even when there is no save.
		/// </summary>
		protected void LoadSimulation()
		{
			isLoaded = true;
			SimulationManagerSaveData savedSimulationData = SaveData<SimulationManager, SimulationManagerSaveData>.LoadSaveData();

			if(savedSimulationData != null)
			{
				parkValue = savedSimulationData.parkValue;

				lock (presimulationResults)
				{
					peepSatisfaction = presimulationResults.presimulationSatisfactionInitialValue = savedSimulationData.peepSatisfactionInitialValue;
					peepFunSatisfaction = presimulationResults.presimulationFunSatisfactionInitialValue = savedSimulationData.peepFunSatisfactionInitialValue;
					peepHygieneSatisfaction = presimulationResults.presimulationHygieneSatisfactionInitialValue = savedSimulationData.peepHygieneSatisfactionInitialValue;
					peepSatietySatisfaction = presimulationResults.presimulationSatietySatisfactionInitialValue = savedSimulationData.peepSatietySatisfactionInitialValue;
					
					presimulationResults.peepGeneration = savedSimulationData.peepGeneration;

					presimulationResults.presimulationSatisfactionFinalValue = savedSimulationData.peepSatisfactionFinalValue;
					presimulationResults.presimulationFunSatisfactionFinalValue = savedSimulationData.peepFunSatisfactionFinalValue;
					presimulationResults.presimulationHygieneSatisfactionFinalValue = savedSimulationData.peepHygieneSatisfactionFinalValue;
					presimulationResults.presimulationSatietySatisfactionFinalValue = savedSimulationData.peepSatietySatisfactionFinalValue;
					presimulationResults.peepSatisfactionChangeRate = savedSimulationData.peepSatisfactionChangeRate;
					presimulationResults.peepFunSatisfactionChangeRate = savedSimulationData.peepFunSatisfactionChangeRate;
					presimulationResults.peepHygieneSatisfactionChangeRate = savedSimulationData.peepHygieneSatisfactionChangeRate;
					presimulationResults.peepSatietySatisfactionChangeRate = savedSimulationData.peepSatietySatisfactionChangeRate;

					presimulationResults.peepAmountChangeRate = savedSimulationData.peepAmountChangeRate;
					presimulationResults.presimulationPeepsInTheParkInitialValue = savedSimulationData.peepsInTheParkInitialValue;
					peepsInThePark = GetPeepsInThePark();
					presimulationResults.presimulationPeepsInTheParkFinalValue = savedSimulationData.peepsInTheParkFinalValue;

					revenuePerHourMax = savedSimulationData.revenuePerHourMax;
					revenuePerHourMin = savedSimulationData.revenuePerHourMin;
				}

				amountOfPeepsCurve.Clear();

				int totalAmountOfPoints = savedSimulationData.amountOfPeepsCurve.Length;

				for (int currentPoint = 0; currentPoint < totalAmountOfPoints; currentPoint++)
				{
					amountOfPeepsCurve.Add(new AmountOfPeepsPoint(savedSimulationData.amountOfPeepsCurve[currentPoint], ((timeForPresimulations * 3600f) / NumberOfIntervalsForCurves) * currentPoint));
				}

				// The saved time is parsed only when it is not empty; otherwise the previous time
				// is kept.
				if (savedSimulationData.time != string.Empty)
				{
					timeForLastSimulation = JsonUtilityX.String2DateTime(savedSimulationData.time);
				}

				peepSatisfaction = GetPeepsSatisfaction();

				EventSystem.Dispatch<AchievementEvents>(AchievementEvents.AchievementGoal, AchievementGoalEnum.ParkValue, parkValue != 1 ? (int)parkValue : 0);
			}
		}
		
		/// <summary>
		/// A park change always restarts the simulation; entering the park does so only once while
		/// shouldStartSimulationOnParkLoad is set, and the flag is then cleared.
		/// </summary>
		public void HandleEvent(System.IComparable gameEvent, object data)								// Has to be public
		{
			if(gameEvent is ParkEditorEvent)
			{
				ParkEditorEvent editorEvent = (ParkEditorEvent)gameEvent;

				switch (editorEvent)
				{
					case ParkEditorEvent.ParkChanged:
						CoroutineRunner.RunCoroutine(StartSimulationProcess());
						break;
				}
			}
			else if(gameEvent is GameState.GameStateEvent)
			{
				GameStateEvent gameStateEvent = (GameStateEvent)gameEvent;

				switch (gameStateEvent)
				{
					case GameStateEvent.ParkEntered:
						if (shouldStartSimulationOnParkLoad)
						{
							CoroutineRunner.RunCoroutine(StartSimulationProcess());
							shouldStartSimulationOnParkLoad = false;
						}
						break;
				}
			}
		}

		/// <summary>
		/// This is the first thing that should be called after obtaining an instance of the SimulationManager.
		/// </summary>
		/// <param name="isNewPark">If this is a park that was just created</param>
		public void Initialize(bool isNewPark)
		{
			// The Initializing status makes IsSimulationProcessCurrentlyRunning report true before
			// the coroutine's first frame.
			this.isNewPark = isNewPark;

			lock (threadControl) 
				threadControl.status = SimulationThreadStatus.Initializing;
			
			CoroutineRunner.RunCoroutine(StartSimulationProcess());
		}

		/// <summary>
		/// Waits one frame, then interrupts any live thread and polls every 2 seconds until it
		/// ends. It recomputes values, starts a new thread and polls each frame. If another process
		/// sets interrupt while it waits, it stops without saving. Otherwise it saves and schedules
		/// notifications.
		/// </summary>
		IEnumerator StartSimulationProcess()
		{
			yield return null;


			if (preSimThread != null && preSimThread.IsAlive)
			{
				lock (threadControl) 
				{
					if (!threadControl.interrupt)
						threadControl.interrupt = true;
				}

				 
				var waitForSecondsInstance = new UnityEngine.WaitForSeconds(2f);
				while (preSimThread != null && preSimThread.IsAlive)
				{
					yield return waitForSecondsInstance;
				}
			}

			// The debug setting is passed to the thread control as the step-by-step flag.
			bool waitForStepByStep = ParkSettingsManager.Instance.IsDebugPresimEnabled();
			lock(threadControl) 
			{
				threadControl.status = SimulationThreadStatus.Running;
			}

			RunSimulationCalculations();
			RunPresimulationCalculations(waitForStepByStep);

			// Wait until the child-thread finishes its job or is interrupted
			bool presimFinishedWithResults = true;
			while (presimFinishedWithResults && (preSimThread != null && preSimThread.IsAlive))
			{
				yield return null;
				lock (threadControl) 
				{
					if (threadControl.interrupt)
						presimFinishedWithResults = false;
				}
			}

			//Only save if simulation wasn't interruptted
			if (presimFinishedWithResults)
			{
				SaveSimulation();
				CoroutineRunner.RunCoroutine(ScheduleSimPushNotes());
			}
		}

		/// <summary>
		/// The key strings are both localization keys and, through their string hashes,
		/// notification ids used for cancelling and scheduling.
		/// </summary>
		private static readonly string PUSHNOTE_STORAGE_KEY = "pushnotes__storage";
		private static readonly string PUSHNOTE_BROKEN_KEY = "pushnotes__broken";
		private static readonly int PUSHNOTE_STORAGE_KEY_HASH = PUSHNOTE_STORAGE_KEY.GetHashCode();
		private static readonly int PUSHNOTE_BROKEN_KEY_HASH = PUSHNOTE_BROKEN_KEY.GetHashCode();

		/// <summary>
		/// For each entity with positive cash flow, a collect time and storage, it estimates when
		/// storage fills and when the entity breaks afterwards. It then replaces the two
		/// notifications with one time picked from each sorted list. The work yields every 10
		/// entities to spread it over frames.
		/// </summary>
		IEnumerator ScheduleSimPushNotes()
		{
			if (ParkManager.currentPark != null) {
				List<ParkEntity> parkEntities = ParkManager.currentPark.GetParkEntitiesAsList();
				int parkEntitiesCount = parkEntities.Count;

				if (parkEntitiesCount > 0) {
					// SortedList keeps times in ascending order and rejects duplicate keys, so
					// equal times are checked and skipped; the char values are placeholders.
					SortedList<System.Nullable<System.DateTime>, char> storageFullTimeList = new SortedList<System.Nullable<System.DateTime>, char>();
					SortedList<System.Nullable<System.DateTime>, char> brokenTimeList = new SortedList<System.Nullable<System.DateTime>, char>();
					
					for(int i = 0; i < parkEntitiesCount; i++) {
						ParkEntity entity = parkEntities[i];
						BasicBrick basicBrick = entity.construction.GetBrick<BasicBrick>();
						CollectableBrick collectableBrick = entity.construction.GetBrick<CollectableBrick>();

						if (basicBrick != null && basicBrick.CashFlowPresimulation > 0 && collectableBrick != null) {
							if (collectableBrick.LastCashCollectDateTime.HasValue) {
								int storage = 0;
								if (entity.Storage(entity.Level, out storage)) {
									float cashFlow = basicBrick.CashFlowPresimulation;
									// Cash flow is per hour; for example, storage 600 at 200 per
									// hour fills in 180 minutes after the last collect.
									float timeToFullInMinutes = storage / cashFlow * 60;
									
									System.Nullable<System.DateTime> storageFullTime = TimeManager.Instance.GetDateTimeForWaitTime(timeToFullInMinutes, collectableBrick.LastCashCollectDateTime);

									if (storageFullTime.HasValue) {
										if (!storageFullTimeList.ContainsKey(storageFullTime)) {
											storageFullTimeList.Add(storageFullTime, ' ');
										}

										BreakableBrick breakableBrick = entity.construction.GetBrick<BreakableBrick>();
										if (breakableBrick != null) {
											int durability = 0;
											if (breakableBrick.GetDurabilityWithBonus(out durability)) {
												// The break time is counted from the storage-full
												// time, using the entity's durability with bonus as
												// the wait.
												System.Nullable<System.DateTime> breakTime = TimeManager.Instance.GetDateTimeForWaitTime(durability, storageFullTime);
		
												if (breakTime.HasValue && !brokenTimeList.ContainsKey(breakTime)) {
													brokenTimeList.Add(breakTime, ' ');
												}
											}
										}
									}
								}
							}
						}

						if (i % 10 == 0) {
							yield return null;
						}
					}
					
					NotificationsManager noteManager = NotificationsManager.Instance;
					// Earlier notifications are cancelled by id before new ones are scheduled.
					noteManager.CancelNotification(PUSHNOTE_STORAGE_KEY_HASH);
					noteManager.CancelNotification(PUSHNOTE_BROKEN_KEY_HASH);

					PushNoteData pushNoteData = SimulationParameters.GetPushNoteData();

					int index;
					if (storageFullTimeList.Count > 0) {
						// Picks the entry at the configured fraction of the sorted times, clamped
						// to the last entry; for example, 0.5 with 7 times gives index 3, the
						// fourth earliest.
						index = Mathf.FloorToInt(pushNoteData.pNFullRideTrigger * storageFullTimeList.Count);
						if (index >= storageFullTimeList.Count)
							index = storageFullTimeList.Count - 1;

						noteManager.ScheduleNotification(storageFullTimeList.ElementAt(index).Key.Value, Evrivik.RCTM.L10N.Localization.Instance.GetLocalizedString(PUSHNOTE_STORAGE_KEY), PUSHNOTE_STORAGE_KEY_HASH);
					}
					
					if (brokenTimeList.Count > 0) {
						index = Mathf.FloorToInt(pushNoteData.pNBrokenTrigger * brokenTimeList.Count);
						if (index >= brokenTimeList.Count)
							index = brokenTimeList.Count - 1;

						noteManager.ScheduleNotification(brokenTimeList.ElementAt(index).Key.Value, Evrivik.RCTM.L10N.Localization.Instance.GetLocalizedString(PUSHNOTE_BROKEN_KEY), PUSHNOTE_BROKEN_KEY_HASH);
					}
				}
			}
		}


		/// <summary>
		/// Counts as timed out once the stopwatch passes the maximum startup loading time. The
		/// stopwatch is stopped only by a completed run, so after an interrupted or failed run it
		/// keeps running until the next run resets it.
		/// </summary>
		public bool IsSimulationProcessDoneOrTimedOut()
		{
			if (IsSimulationProcessDone())
				return true;

			lock (presimStopwatch)
			{
				if (presimStopwatch.Elapsed.TotalSeconds > SimulationParameters.GetParkLoadingData().maxLoadingTimeOnStartUp)
					return true;
			}

			return false;
		}

		/// <summary>
		/// Consumes the Finished state by resetting it to Idle, so only the first caller after a
		/// run sees true.
		/// </summary>
		public bool IsSimulationProcessDone()
		{
			lock(threadControl)
			{
				if (threadControl.status == SimulationThreadStatus.Finished)
				{
					threadControl.status = SimulationThreadStatus.Idle;
					return true;
				}
			}

			return false;
		}

		public bool IsSimulationProcessCurrentlyRunning()
		{
			lock (threadControl)
			{
				if (threadControl.status == SimulationThreadStatus.Initializing || threadControl.status == SimulationThreadStatus.Running)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Flattens every card-type list of the current copy into one new list while holding that
		/// dictionary's lock; the entities are the same objects the dictionary holds.
		/// </summary>
		public List<ParkEntity> GetCopyOfEntitiesForPresimulation()
		{
			List<ParkEntity> list = new List<ParkEntity>();

			lock (EntitiesForPresimulation)
			{
				int totalEntities = EntitiesForPresimulation.Count;

				for (int currentCardType = 0; currentCardType < totalEntities; currentCardType++)
				{
					List<ParkEntity> entitiesOfType = EntitiesForPresimulation.ElementAt(currentCardType).Value;
					int totalEntitiesPerType = entitiesOfType.Count;
					for (int i = 0; i < totalEntitiesPerType; ++i)
						list.Add(entitiesOfType[i]);
				}
			}

			return list;
		}
	}
}
