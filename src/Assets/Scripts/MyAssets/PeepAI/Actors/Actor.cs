/*
 * Simulates one park visitor: it owns its AI helpers, needs, lifespan and current action, and
 * advances them on each Update call. Update counts down the visit time for non-virtual peeps and
 * ends a ride once the in-entity time has passed. It then either asks the behavior to pick a new
 * action or starts the one already picked. When an action finishes, OnActionFinished clears it so
 * the next Update picks again, and marks the actor finalized if Exit was set. Animation and idea
 * events are relayed to whatever handlers the host registers through the Add/Remove methods.
 */
using Evrivik.RCTM.AI.Peeps;
using Evrivik.RCTM.Core.AI;
using Evrivik.RCTM.Core.AI.Math;
using Evrivik.RCTM.DeLorean;
using System;
using System.Collections.Generic;
using Action = Evrivik.RCTM.Core.AI.Action;

namespace Evrivik.RCTM.AI
{
    public class Actor : IDisposable, IActionContext
    {
        public enum ActorType
        {
            Normal = 0,
            Virtual = 1
        }

        public enum PeepNeedState
        {
            Critical,
            Emergency,
            Needy,
            Neutral,
            Satisfied,
        }

        public enum PeepSatisfactionState
        {
            PissedOff,
            Unhappy,
            Neutral,
            SlightlyHappy,
            VeryHappy,
            Euphoric,
        }


        /// <summary>
        /// Raised with a null argument when a ride ends in Update; if nothing is subscribed, the
        /// ride is not ended and the check repeats on the next Update.
        /// </summary>
        public event ActionEvent actionEvent;

        protected Vector3 actorPosition = new Vector3(0.0f, 0.0f, 0.0f);
        protected const int MaxPosDim = 3;
        private Awareness awareness;
        private PeepBehavior behavior;
        private AIController controller;
        private Needs needs;
        private ParkEntity destinationEntity;
        private Action currentAction;
        private PeepProfile profile;
        private float timeAliveLeft;
        /// <summary>
        /// Public, cleared on reset, and set to null by Dispose.
        /// </summary>
        public List<string> visitedEntitiesId;
        private bool midLifeMoodThoughtHandled;
        protected bool exit;
        protected bool forceLeavePark;
        protected bool finalized;

        /// <summary>
        /// Shared reference supplied by the caller; the constructor and ResetActor store it without
        /// copying.
        /// </summary>
        protected Dictionary<GeneratedEnums.CardTypeEnum, List<ParkEntity>> entitiesList;
        protected int amountOfVirtualInstances = 1;
        protected ActorType actorType;
        /// <summary>
        /// Zeroed at the start of every Update, for virtual and normal actors alike.
        /// </summary>
        protected float virtualElapsedTime;
        private string name;
        private Guid id;
        /// <summary>
        /// Timing state for the visit countdown and the ride duration, passed by ref to
        /// TimeManager.GetTimeOver, which may read and update them between calls.
        /// </summary>
        private DateTime? lastAliveTime;
        private DateTime? lastUseRideAction;
        private bool usingRide;


        protected event AnimationCall animate;


        protected event ExpressIdea Expresion;



        public Actor(Vector3 initialPosition, Dictionary<GeneratedEnums.CardTypeEnum, List<ParkEntity>> entitiesListRef, string name = "", ActorType type = ActorType.Normal)
        {
            entitiesList = entitiesListRef;
            actorPosition = initialPosition;
            // Controller and awareness receive this actor before behavior is built, because
            // behavior takes both the awareness and the actor.
            controller = new Peeps.AIController(this);
            awareness = new Awareness(this);
            behavior = new PeepBehavior(awareness, this);
            needs = new Needs();
            currentAction = null;
            exit = false;
            // Starts at the full staying time; RandomizeLifeParameters may later shrink it.
            timeAliveLeft = SimulationParameters.GetPeepMaxStayingTimeInHours();
            midLifeMoodThoughtHandled = false;
            forceLeavePark = false;
            visitedEntitiesId = new List<string>();
            id = System.Guid.NewGuid();
            this.name = name;
            finalized = false;
            actorType = type;
            amountOfVirtualInstances = 1;
        }

        public int AmountOfVirtualInstances { get { return amountOfVirtualInstances; } set { amountOfVirtualInstances = value; } }

        /// <summary>
        /// Any args notify the controller that the animation ended; only AnimationEndedEventArgs
        /// also move the stored position to the animation's final position.
        /// </summary>
        public void AnimationEventHandler(EventArgs args)
        {
            AnimationEndedEventArgs animArgs = args as AnimationEndedEventArgs;
            if(animArgs != null)
            {
                actorPosition = animArgs.finalPosition;
            }
            controller.AnimationEnded();
        }

        public void AddAnimationCallHandler(AnimationCall handler)
        {
            animate += handler;
        }

        public void RemoveAnimationCallHandler(AnimationCall handler)
        {
            animate -= handler;
        }

        public void Animate(System.EventArgs args)
        {
            if (animate != null)
            {
                animate(args);
            }
        }

        public void AddExpressIdeaHandler(ExpressIdea handler)
        {
            Expresion += handler;
        }

        public void RemoveExpressIdeaHandler(ExpressIdea handler)
        {
            Expresion -= handler;
        }

        /// <summary>
        /// Ideas are suppressed for virtual peeps and while the peep is on a ride, even when
        /// handlers are registered.
        /// </summary>
        public void ExpressIdea(System.EventArgs args)
        {
            if (!VirtualPeep && !UsingRide)
            {
                if (Expresion != null)
                {
                    Expresion(args);
                }
            }
        }

        public Guid Id { get => id;}
        public string Name { get => name;}
        public float VirtualElapsedTime { get => virtualElapsedTime; set => virtualElapsedTime = value; }
        public Dictionary<GeneratedEnums.CardTypeEnum, List<ParkEntity>> EntitiesList { get => entitiesList; set => entitiesList = value; }
        public Vector3 ActorPosition { get => actorPosition; set => actorPosition = value; }
        public Awareness Awareness { get => awareness; }
        public AIController Controller { get => controller; }
        public Needs PeepNeeds { get => needs; }
        public ParkEntity DestinationEntity { get => destinationEntity; set => destinationEntity = value; }
        public Action CurrentAction { get => currentAction; set => currentAction = value; }
        public PeepProfile Profile { get => profile; }
        public float TimeAliveLeft { get => timeAliveLeft; set { timeAliveLeft = value; } }
        public bool Exit { get => exit; set => exit = value; }
        public bool ForceLeavePark { get => forceLeavePark; set => forceLeavePark = value; }
        /// <summary>
        /// Setting true makes the actor virtual; setting false leaves the type as it is, so use
        /// Type to turn a virtual actor back into a normal one.
        /// </summary>
        public bool VirtualPeep { get => actorType == ActorType.Virtual; set => actorType = value ? ActorType.Virtual : actorType;  }
        public ActorType Type { get => actorType; set => actorType = value; }
        public bool Finalized { get => finalized; }
        /// <summary>
        /// Latches: once true, the setter ignores further writes, and only ResetActor or Initialize
        /// clear the field.
        /// </summary>
        public bool MidLifeMoodThoughtHandled { get { return midLifeMoodThoughtHandled; }
            set
            {
                if (!midLifeMoodThoughtHandled)
                {
                    midLifeMoodThoughtHandled = value;
                }
            }
        }

        public void SetProfile(GeneratedEnums.PeepAgeProfileTypeEnum profileType, int priceTolerance, GeneratedEnums.FoodTypeEnum foodPreference)
        {
            profile = new PeepProfile(profileType, foodPreference, priceTolerance);
        }

        public void SetProfile(PeepCategory Category, int priceTolerance, GeneratedEnums.FoodTypeEnum foodPreference)
        {
            profile = new PeepProfile(Category, foodPreference, priceTolerance);
        }

        /// <summary>
        /// Recycles the actor for a new visit: id, name, profile, type and the AI helpers are kept,
        /// while needs, lifespan, flags, the visited list and the virtual-instance count return to
        /// their start values.
        /// </summary>
        public void ResetActor(Vector3 initialPosition, Dictionary<GeneratedEnums.CardTypeEnum, List<ParkEntity>> entitiesListRef)
        {
            entitiesList = entitiesListRef;
            actorPosition = initialPosition;
            needs.RestartNeeds();
            currentAction = null;
            exit = false;
            timeAliveLeft = SimulationParameters.GetPeepMaxStayingTimeInHours();
            midLifeMoodThoughtHandled = false;
            forceLeavePark = false;
            visitedEntitiesId.Clear();
            finalized = false;
            amountOfVirtualInstances = 1;
        }

        /// <summary>
        /// Same reset as the other overload, but keeps the current position and entity list.
        /// </summary>
        public void ResetActor()
        {
            needs.RestartNeeds();
            currentAction = null;
            exit = false;
            timeAliveLeft = SimulationParameters.GetPeepMaxStayingTimeInHours();
            midLifeMoodThoughtHandled = false;
            forceLeavePark = false;
            visitedEntitiesId.Clear();
            finalized = false;
            amountOfVirtualInstances = 1;
        }

        public void Initialize()
        {
            timeAliveLeft = SimulationParameters.GetPeepMaxStayingTimeInHours();
            midLifeMoodThoughtHandled = false;
            if (!VirtualPeep)
            {
            }
        }
        /// <summary>
        /// Multiplies the current timeAliveLeft, so call it after the lifespan has been set and
        /// only once per visit, or the factors compound. Example: a timeFactor of 0.8 turns a
        /// 4-hour stay into 3.2, and with a sign of -1 each need starts 0.8 times its changing
        /// factor below the presimulation result.
        /// </summary>
        public void RandomizeLifeParameters()
        {
            if (!VirtualPeep)
            {
                var rdGen = RandomNumberGenerator.Instance;
                var randomizationParams = SimulationParameters.GetPeepRandomizationParameters();
                float timeFactor = rdGen.Range(randomizationParams.timeAliveLeftFactor, 1f);
                timeAliveLeft *= timeFactor;
                // The sign decides whether needs start above, below or at the presimulation
                // values; a sign of zero leaves them equal to those values.
                int randomSign = rdGen.Range(-1, 2);
                float needSubtractor = timeFactor * randomSign;

                var presimResults = SimulationManager.Instance.ResultsFromPresimulation;
                needs.SetNeedsToValues(presimResults.presimulationFunSatisfactionFinalValue + needSubtractor * randomizationParams.funChangingFactor,
                    presimResults.presimulationHygieneSatisfactionFinalValue + needSubtractor * randomizationParams.hygieneChangingFactor,
                    presimResults.presimulationSatietySatisfactionFinalValue + needSubtractor * randomizationParams.satietyChangingFactor);
            }
        }

        public bool UsingRide
        {
            get { return usingRide; }
            set { usingRide = value; }
        }

        public void Update()
        {
            if(!VirtualPeep)
            {
                if (timeAliveLeft > 0)
                {
                    // timeAliveLeft is multiplied by 60 before being passed; once the time is over
                    // it is set to 0, and the countdown is skipped from then on.
                    if (TimeManager.Instance.GetTimeOver(timeAliveLeft * 60, ref lastAliveTime))
                    {
                        timeAliveLeft = 0;
                    }
                }
            }
            virtualElapsedTime = 0;
            if (usingRide)
            {
                
                // Ride length depends on whether the peep is virtual.
                if(TimeManager.Instance.GetTimeOver(SimulationParameters.GetTimeInEntityInMinutes(VirtualPeep), ref lastUseRideAction))
                {
                    if(actionEvent != null)
                    {
                        usingRide = false;
                        actionEvent(null);
                    }
                }
            }
            if (currentAction == null)
            {
                // Execute is expected to assign CurrentAction; the finish handler is attached only
                // if it did, and the new action is started on a later Update rather than now.
                behavior.Execute();
                if (currentAction != null)
                {
                    currentAction.OnActionFinished += OnActionFinished;
                }
            }
            else
            {
                if (!currentAction.Started)
                {
                    // Started guards against starting the same action twice across Updates.
                    currentAction.Start();
                }
            }

        }

        public void OnActionFinished(bool result)
        {
            // Unsubscribe before clearing, so the finished action keeps no reference back to this
            // actor.
            currentAction.OnActionFinished -= OnActionFinished;
            currentAction = null;
            // Finalized is set only after an action completes while Exit is true, not at the
            // moment Exit is set.
            if (exit)
            {
                finalized = true;
            }
;        }

        // IDisposable
        public void Dispose()
        {
            if (this != null)
            {
                // Disposal runs under a lock on this actor; afterwards behavior, needs and the
                // visited list are null, so Update and ResetActor must not be called again.
                lock (this)
                {
                    if (awareness != null)
                    {
                        awareness.Dispose();
                    }
                    if (controller != null)
                    {
                        controller.Dispose();
                    }
                    if (currentAction != null)
                    {
                        currentAction.Dispose();
                    }
                    if(visitedEntitiesId != null)
                    {
                        visitedEntitiesId.Clear();
                    }
                    visitedEntitiesId = null;
                    behavior = null;
                    needs = null;
                }
            }
        }

        /// <summary>
        /// Weighted average of fun, hygiene and satiety divided by sumSatisfactionWeight, clamped
        /// to 0..100. Example: fun 80, hygiene 50 and satiety 20 with weights 2, 1, 1 and a divisor
        /// of 4 give (160 + 50 + 20) / 4 = 57.5.
        /// </summary>
        public float GetSatisfaction()
        {
            var weightData = SimulationParameters.GetPeepSatisfactionWeightData();
            var satisfaction = (PeepNeeds.Fun * weightData.funSatisfactionWeight + 
                PeepNeeds.Hygiene * weightData.hygieneSatisfactionWeight + 
                PeepNeeds.Satiety * weightData.satietySatisfactionWeight)/weightData.sumSatisfactionWeight;
            if (satisfaction > 100)
            {
                satisfaction = 100f;
            }
            else if (satisfaction < 0)
            {
                satisfaction = 0;
            }
            return satisfaction;
        }

        public PeepSatisfactionState GetStatisfactionState()
        {
            var satisfaction = GetSatisfaction();
            // Satisfaction is passed as a 0..1 fraction; the returned index is cast straight to
            // the enum, where 0 is PissedOff and 5 is Euphoric.
            int satisfactionState = SimulationParameters.GetPeepOverallSatisfactionIndex(satisfaction/100f);
            return (PeepSatisfactionState)satisfactionState;
        }

    }   
}
