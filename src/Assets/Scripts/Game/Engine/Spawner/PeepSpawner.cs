/*
 * Spawns visible peep objects into one container and paces them with a countdown derived from the
 * simulation's peep generation rate, while keeping running counts of kids, teens and adults. Each
 * frame Update recomputes the rate and calls Spawn when the countdown has run out and the visible
 * count is below both the visible cap and a target built from the simulated park population. On
 * park load, SpawnInitialPeepsOnPark places peeps on random blocks connected to the entrance; if
 * told to stop early, it waits for ParkEntered, and FinishSpawningInitialPeepsInPark then spawns
 * the rest. Virtual peeps for presimulation come from a pool or are built as Actor objects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Copper.Utils;
using Evrivik.RCTM.AI;
using Evrivik.RCTM.AI.Peeps;
using Assets.Scripts.AI.Peeps.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.Achievements;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.ParkEditor;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.Social;
using UnityEngine;

namespace Evrivik.RCTM.Engine.Spawner
{
    public class PeepSpawner : MonoBehaviour, IEventObserver
    {
        /// <summary>
        /// Caps the number of distinct random blocks picked for initial peeps; when more peeps than
        /// this are spawned, they share these blocks.
        /// </summary>
        private const int MAX_INITIAL_PEEP_SPAWN_LOCATIONS = 10;
        private const float spawnTimeAfterParkChange = 0.5f;
        /// <summary>
        /// Multiplier in UpdateGenerationValues that raises the rate sharply while visible peeps
        /// lag behind the simulated count.
        /// </summary>
        private static float GenerationGain = 100.0f;

        protected VirtualPeepsPool virtualPeepsPool;
        public DemoPeepVariations peepVariations;
        [SerializeField]private List<GameObject> spawnPoints;

        public SpawnSettings spawnSettings;
        /// <summary>
        /// Seconds left until the next regular spawn; Update counts it down and UpdateNextSpawnTime
        /// refills it.
        /// </summary>
        private float spawnTime;
        /// <summary>
        /// Initial peeps still waiting to be spawned; it drops by one per initial spawn and is
        /// added into GetAmountOfPeeps, so pending peeps are already counted.
        /// </summary>
        private int initialPeepsInPark;
        private WorldBlock[] initialPeepsRandomSpawnLocations;

        private GameObject peepContainer;

        private int amountKids;
        private int amountTeens;
        private int amountAdults;
        private float peepGeneration;
        private float basePeepGeneration;
        /// <summary>
        /// Set by the ParkChanged event and cleared by UpdateGenerationValues once the countdown
        /// has been re-evaluated.
        /// </summary>
        private bool shouldForceSpawnTimeUpdate;
        
        /// <summary>
        /// Read by the initial spawn coroutine after each peep, so setting it takes effect before
        /// the next one.
        /// </summary>
        public bool ShouldStopSpawningInitialPeepsInPark { get; set; }
        public bool HasStoppedSpawningInitialPeepsInPark { get; private set; }

        public GameObject PeepContainer
        {
            get
            {
                return peepContainer;
            }
        }

        public object world { get; private set; }

        public int GetAmountOfKidsInPark()
        {
            return amountKids;
        }

        public int GetAmountOfTeensInPark()
        {
            return amountTeens;
        }

        /// <summary>
        /// Works out to GetAmountOfPeeps minus kids minus teens, so adults take up any pending
        /// initial peeps and campaign bonus; e.g. kids 3, teens 2, adults 5, total 12 gives 12-12=0
        /// excess subtracted... i.e. 5-(10-12)=7.
        /// </summary>
        public int GetAmountOfAdultsInPark()
        {
            int amountOfChildrenAndTeens = amountKids + amountTeens + amountAdults - GetAmountOfPeeps();
            return amountAdults - amountOfChildrenAndTeens;
        }
        
        private void Awake()
        {
            // Settings are loaded from the database here, before peepGeneration is seeded from
            // them.
            spawnSettings = new SpawnSettings();

            peepContainer = new GameObject("peepContainer");
            peepContainer.transform.position = Vector3.zero;

            peepGeneration = spawnSettings.basePeepsGenerationRate;

            virtualPeepsPool = new VirtualPeepsPool(SimulationManager.Instance.BasePeepSimulAmount);
            // Paired with the Unregister in OnDestroy.
            EventSystem.Register(this, typeof(ParkEditorEvent));
        }

        public void Start()
        {            
            UpdateGenerationValues();
        }

        private void Update()
        {
            // With no variations assigned there are no prefabs to pick, so regular spawning is
            // skipped entirely.
            if (peepVariations == null) //Demo check
            {
                return;
            }

            UpdateGenerationValues();

            if (spawnTime <= 0)
            {
                int currentPeepsAmount = peepContainer.transform.childCount;

                // Target example: 200 simulated peeps, base rate 50 per hour and a 4 hour maximum
                // stay give 400, so spawning continues while fewer than 400 peeps, and fewer than
                // maxVisiblePeeps, are visible.
                if (currentPeepsAmount < spawnSettings.maxVisiblePeeps && 
                currentPeepsAmount < SimulationManager.Instance.GetPeepsInThePark() + spawnSettings.basePeepsGenerationRate * SimulationParameters.GetPeepMaxStayingTimeInHours())
                {
                    Spawn();
                }
            }
            else
            {
                spawnTime -= Time.deltaTime;
            }
        }

        public void CalculateInitialPeepsInPark()
        {
            // Clamps to 1..maxVisiblePeeps; a simulation count of 0 gives 1, and 800 with a cap of
            // 500 gives 500.
            initialPeepsInPark = Math.Min(spawnSettings.maxVisiblePeeps, Math.Max(1, SimulationManager.Instance.GetPeepsInThePark()));
        }
        
        /// <summary>
        /// Coroutine; it yields after each location pick and at every fifth peep (i = 0, 5, 10, …)
        /// to spread the work over frames.
        /// </summary>
        public IEnumerator SpawnInitialPeepsOnPark()
        {
            if (initialPeepsInPark > 0)
            {
                HasStoppedSpawningInitialPeepsInPark = false;

                int arraySize = Math.Min(initialPeepsInPark, MAX_INITIAL_PEEP_SPAWN_LOCATIONS);
                initialPeepsRandomSpawnLocations = new WorldBlock[arraySize];
                World world = ParkManager.currentParkManager.GetWorld();
                WorldBlock entranceBlock = world.EntranceBlock;
                List<WorldBlock> blocks = world.GetPathFindingBlocksConnected(entranceBlock);
                // With no connected blocks, the array stays all null and Spawn falls back to the
                // entrance block.
                if (blocks.Count > 0)
                {
                    for (int i = 0; i < arraySize; i++)
                    {
                        initialPeepsRandomSpawnLocations[i] = blocks[RandomNumberGenerator.Instance.Range(0, blocks.Count)];
                        yield return null;
                    }
                }

                int peepsToSpawn = initialPeepsInPark;
                var loadingData = SimulationParameters.GetParkLoadingData();
                for (int i = 0; i < peepsToSpawn; i++)
                {
                    SpawnInitialPeepInPark();

                    if (ShouldStopSpawningInitialPeepsInPark)
                    {
                        // Listening for GameStateEvent lets HandleEvent start
                        // FinishSpawningInitialPeepsInPark on ParkEntered;
                        // HasStoppedSpawningInitialPeepsInPark is still set to true below after
                        // the break.
                        EventSystem.Register(this, typeof(GameStateEvent));
                        break;
                    }
                    
                    if (i % 5 == 0)
                    {
                        yield return null;
                    }
                }
            }
            HasStoppedSpawningInitialPeepsInPark = true;
        }

        private IEnumerator FinishSpawningInitialPeepsInPark()
        {
            if (initialPeepsInPark > 0)
            {
                // Waits three seconds, then spawns the remaining initial peeps at one per frame.
                yield return new WaitForSeconds(3);

                int peepsToSpawn = initialPeepsInPark;
                for (int i = 0; i < peepsToSpawn; i++)
                {
                    SpawnInitialPeepInPark();
                    yield return null;
                }
            }
            // Cleared after the remaining peeps are spawned.
            initialPeepsRandomSpawnLocations = null;
        }

        private void SpawnInitialPeepInPark()
        {
            Spawn(true);
            // Decrementing here keeps GetAmountOfPeeps from counting a peep both as pending and as
            // a child of the container.
            initialPeepsInPark--;
        }

        public void HandleEvent(IComparable gameEvent, object data)
        {
            if (gameEvent is GameStateEvent && (GameStateEvent) gameEvent == GameStateEvent.ParkEntered)
            {
                // Unregistering first makes the finishing coroutine start only once per stop.
                EventSystem.Unregister(this, typeof(GameStateEvent));
                CoroutineRunner.RunCoroutine(FinishSpawningInitialPeepsInPark());
            }
            else if (gameEvent is ParkEditorEvent && (ParkEditorEvent) gameEvent == ParkEditorEvent.ParkChanged)
            {
                this.shouldForceSpawnTimeUpdate = true;
            }
        }

        public void PeepsActivate(bool activate)
        {
            peepContainer.SetActive(activate);
        }

        public void Spawn(bool randomly = false)
        {
            // An inactive container spawns nothing and leaves the counts and the countdown
            // untouched, so Update tries again every frame.
            if (!peepContainer.activeInHierarchy)
            {
                return;
            }

            PeepGenerationProfileData profileData;
            PeepGenerationPriceToleranceData priceToleranceData;
            PeepGenerationFoodPreferenceData foodPrefData;

            // We need to set up these profiles beforehand
            DefaultProfilesDistribution.GetPeepGenerationData(out profileData, out priceToleranceData, out foodPrefData);

            float peepHeight = 0f;
            GameObject variation = null;
            do
            {
                // Repeats until a prefab is returned; GetPeepVariation returns null when the
                // profile maps to none of the three ages.
                variation = GetPeepVariation(profileData.profileValue, out peepHeight);
            } while (variation == null);

            // Profiles other than these six are counted in none of the age totals.
            switch (profileData.profileValue)
            {
                case PeepAgeProfileTypeEnum.KidLow:
                case PeepAgeProfileTypeEnum.KidMedium:
                    amountKids++;
                    break;

                case PeepAgeProfileTypeEnum.TeenHigh:
                case PeepAgeProfileTypeEnum.TeenVeryHigh:
                    amountTeens++;
                    break;

                case PeepAgeProfileTypeEnum.AdultMedium:
                case PeepAgeProfileTypeEnum.AdultHigh:
                    amountAdults++;
                    break;
            }

            WorldBlock spawnBlock = null;

            // Initial peeps start on a random connected block; a null entry, or a regular spawn,
            // falls back to the entrance.
            if (randomly && initialPeepsRandomSpawnLocations.Length > 0) {
                spawnBlock = initialPeepsRandomSpawnLocations[RandomNumberGenerator.Instance.Range(0, initialPeepsRandomSpawnLocations.Length)];
            }
            if (spawnBlock == null) {
                World world = ParkManager.currentParkManager.GetWorld();
                spawnBlock = world.EntranceBlock;
            }

            GameObject newPeep = (GameObject)Instantiate(variation, spawnBlock.GetEntrancePosition(), Quaternion.identity);
            // Parenting to the container is what makes childCount equal the number of visible
            // peeps.
            newPeep.transform.parent = peepContainer.transform;
            Animator animator = newPeep.GetComponentInChildren<Animator>();
            if (animator != null)
            {
                // Animation speed is scaled by the simulation walking speed so that the animation
                // and the movement stay matched.
                animator.speed *= SimulationParameters.GetPeepWalkingSpeed();
            }

            PeepComponent peepComponent = newPeep.AddComponent<PeepComponent>();
            peepComponent.SetProfile(profileData.profileValue, priceToleranceData.priceToleranceValue, foodPrefData.foodPrefValue);
            peepComponent.PeepHeight = peepHeight;

            if (randomly)
            {
                // Initial peeps get randomized life parameters and do not touch the spawn
                // countdown.
                peepComponent.RandomizeLifeParameters();
            }
            else
            {
                // Only regular spawns restart the countdown and may show an entrance thought.
                UpdateNextSpawnTime();
                PeepThoughtEventArgs.ThoughtType thought =  PeepsThoughtsDisplayManager.Instance.GetParkEntranceThought();
                if( thought != PeepThoughtEventArgs.ThoughtType.None)
                {
                    PeepThoughtEventArgs idea = new PeepThoughtEventArgs();
                    idea.type = thought;
                    peepComponent.ExpressIdea(idea);
                }
            }
            // Reports the total, including pending initial peeps and the campaign bonus, to
            // achievements.
            EventSystem.Dispatch<AchievementEvents>(AchievementEvents.AchievementGoal, AchievementGoalEnum.PeepCount, GetAmountOfPeeps());
        }

        public VirtualPeepsPool GenerateVirtualPeeps(
            int amount,
            ref Dictionary<CardTypeEnum, List<ParkEntity>> EntitiesForPresimulation, ref Vector3 EntrancePoint)
        {
            // Resets, then resizes, the same pool instance, which is returned on every call.
            virtualPeepsPool.ResetPeeps(ref EntitiesForPresimulation, ref EntrancePoint);
            virtualPeepsPool.ResizeVirtualPeepsPool(amount, ref EntitiesForPresimulation, ref EntrancePoint);

            return virtualPeepsPool;
        }

        public Actor GenerateVirtualPeep(Dictionary<CardTypeEnum, List<ParkEntity>> EntitiesForPresimulation, Vector3 EntrancePoint)
        {
            PeepGenerationProfileData profileData;
            PeepGenerationPriceToleranceData priceToleranceData;
            PeepGenerationFoodPreferenceData foodPrefData;

            // We need to set up these profiles beforehand
            DefaultProfilesDistribution.GetPeepGenerationData(out profileData, out priceToleranceData, out foodPrefData);

            // Returns null when any of the three generation records is missing.
            if (profileData == null || priceToleranceData == null || foodPrefData == null)
            {
                return null;
            }

            Actor virtualPeep = new Actor((Evrivik.RCTM.Core.AI.Math.Vector3)EntrancePoint, EntitiesForPresimulation, "VirtualPeep", Actor.ActorType.Virtual);
            virtualPeep.SetProfile(profileData.profileValue, priceToleranceData.priceToleranceValue, foodPrefData.foodPrefValue);
            virtualPeep.Initialize();
            return virtualPeep;
        }

        /// <summary>
        /// Picks a random prefab from the age's list, with Random.Range's upper bound exclusive, so
        /// each list needs at least one entry; the height is 3 for kids and 5 for teens and adults.
        /// </summary>
        GameObject GetPeepVariation(PeepAgeProfileTypeEnum profileData, out float peepHeight)
        {
            GameObject peepGameObject = null;
            peepHeight = 0f;

            PeepCategory peepCategory = new PeepCategory(profileData);

            if (peepCategory != null)
            {
                switch (peepCategory.age)
                {
                    case PeepCategory.PeepAge.Kid:
                        peepGameObject = peepVariations.peepKids[UnityEngine.Random.Range(0, peepVariations.peepKids.Count)];
                        peepHeight = 3f;
                        break;

                    case PeepCategory.PeepAge.Teen:
                        peepGameObject = peepVariations.peepTeens[UnityEngine.Random.Range(0, peepVariations.peepTeens.Count)];
                        peepHeight = 5f;
                        break;

                    case PeepCategory.PeepAge.Adult:
                        peepGameObject = peepVariations.peepAdults[UnityEngine.Random.Range(0, peepVariations.peepAdults.Count)];
                        peepHeight = 5f;
                        break;
                }
            }

            return peepGameObject;
        }

        float ComputeParkPriceRatio(float parkValue, float rootValue, float setPrice)
        {
            // Takes the rootValue-th root of parkValue; e.g. parkValue 10000 and rootValue 2 give
            // 100, and a price of 150 then gives (150-100)/(100*100) = 0.005.
            float sqrtParkValue = (float) Math.Pow(parkValue, (1f / rootValue));

            // A zero root returns 0 rather than dividing by zero.
            if (sqrtParkValue == 0f)
            {
                return 0f;
            }

            return (float) (((setPrice - sqrtParkValue) / (sqrtParkValue * 100d)));
        }

        float GetEntancePriceBonus(float parkPriceRatio)
        {
            // A price above the root gives a negative bonus, and one below it a positive bonus.
            return parkPriceRatio * -1f;
        }

        void UpdateNextSpawnTime()
        {
            // Peeps per hour to seconds per peep; a rate of 50 gives 3600/50 = 72 seconds.
            spawnTime = (1f * 60 * 60) / peepGeneration;
        }

        protected void UpdateGenerationValues()
        {
            int peepsCount = peepContainer.transform.childCount;
            int peepsInPark = SimulationManager.Instance.GetPeepsInThePark();

            // Example: 200 simulated and 150 visible gives 1 + 50*100/200 = 26, so a base rate of
            // 50 becomes 1300 per hour; once the visible count catches up, the factor is 1.
            float peepsNotInCampusRatio = peepsInPark <= 0 ? 1f : 1 + Math.Max(peepsInPark - peepsCount, 0) * GenerationGain / peepsInPark;

            float prevBasePeepGeneration = basePeepGeneration;
            basePeepGeneration = SimulationManager.Instance.PeepGeneration;

            peepGeneration = basePeepGeneration * peepsNotInCampusRatio;

            // The countdown is re-evaluated only when the base rate changes or the park was
            // edited, not on every frame's ratio change.
            if (basePeepGeneration != prevBasePeepGeneration || this.shouldForceSpawnTimeUpdate)
            {
                // Min only shortens the countdown and never lengthens a wait that is already
                // shorter.
                spawnTime = Math.Min(spawnTime, (1 * 60 * 60) / peepGeneration);
                this.shouldForceSpawnTimeUpdate = false;
            }
        }

        public void Despawn(PeepComponent peepDespawning)
        {
            if (peepDespawning == null)
            {
                return;
            }

            switch (peepDespawning.PeepProfileType)
            {
                case PeepAgeProfileTypeEnum.KidLow:
                case PeepAgeProfileTypeEnum.KidMedium:
                    // Guards keep the age counts from going negative.
                    if (amountKids > 0)
                        amountKids--;
                    break;

                case PeepAgeProfileTypeEnum.TeenHigh:
                case PeepAgeProfileTypeEnum.TeenVeryHigh:
                    if (amountTeens > 0)
                        amountTeens--;
                    break;

                case PeepAgeProfileTypeEnum.AdultMedium:
                case PeepAgeProfileTypeEnum.AdultHigh:
                    if (amountAdults > 0)
                        amountAdults--;
                    break;
            }
            // Reports one less than GetAmountOfPeeps, floored at 0.
            EventSystem.Dispatch<AchievementEvents>(AchievementEvents.AchievementGoal, AchievementGoalEnum.PeepCount, Mathf.Max(0, GetAmountOfPeeps() - 1));
        }

        public void OnDestroy()
        {
            // Without a container, the pool disposal and the event unregistration are skipped as
            // well.
            if (peepContainer == null)
            {
                return;
            }

            virtualPeepsPool.Dispose();

            Destroy(peepContainer);

            EventSystem.Unregister(this, typeof(ParkEditorEvent));
        }

        public int GetAmountOfPeeps()
        {
            // Example: 100 visible and 20 pending give 120; a 0.25 boost adds 30, giving 150,
            // which a capacity of 140 caps to 140.
            var defaultPeepCount = peepContainer.transform.childCount + initialPeepsInPark;
            
            // Calculate Marketing Campaigns Bonus
            float campaignFactor = MarketingCampaignsManager.Instance.GetCurrentPeepsBoost();
            float campaignCountBonus = defaultPeepCount * campaignFactor;
            
            return Mathf.Min(defaultPeepCount + Mathf.FloorToInt(campaignCountBonus), SimulationManager.Instance.RealParkCapacity);
        }
    }

    /// <summary>
    /// The field initializers are defaults; the constructor overwrites five of them from the
    /// PeepGeneration record, while maxPeepsInPark and basePeepsSimulationAmount keep their
    /// defaults.
    /// </summary>
    [Serializable]
    public class SpawnSettings
    {
        public float basePeepsGenerationRate = 50;
        public float generationRatio = 2;
        public float notInRideFactor = 2;

        public float maxPeepGenerationRate = 1000;
        public int maxVisiblePeeps = 500;
        public int maxPeepsInPark = 500;
        public float basePeepsSimulationAmount = 100;

        public SpawnSettings()
        {
            // Loaded the Peep Generation settings from Database.
            var peepGenerationData = GameDataManager.GetInstanceFromDatabase<PeepGenerationData>("PeepGeneration");
            this.basePeepsGenerationRate = peepGenerationData.basePeepGeneration;
            this.generationRatio = peepGenerationData.generationRatio;
            this.maxPeepGenerationRate = peepGenerationData.maxPeepGeneration;
            this.maxVisiblePeeps = peepGenerationData.maxVisiblePeeps;
            this.notInRideFactor = peepGenerationData.notInRideFactor;
        }
    }
}
