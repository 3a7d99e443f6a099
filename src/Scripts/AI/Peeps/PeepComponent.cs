/*
 * Binds a simulated Actor to a Unity game object: Awake creates the actor, Start hands it the
 * profile, Update advances it every frame, and the object is removed once the actor reports it is
 * finalized. The actor talks back through two handlers. Animation requests show, hide or move the
 * object along a DOTween path. Thoughts are queued in nextThought and turned into a thought bubble
 * in Update when none is showing. Selecting the peep opens a view, a debug window and a selection
 * tile; deselecting it or destroying the object closes them.
 */
using UnityEngine;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.Core.AI.Math;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Core.AI;
using DG.Tweening;
using Assets.Scripts.AI.Peeps.Events;
using Evrivik.RCTM.Utils;
using static Evrivik.RCTM.Views.PeepView;

namespace Evrivik.RCTM.AI.Peeps
{
	public class PeepComponent : MonoBehaviour, IEventObserver
	{
		/// <summary>
		/// Raised from AnimationEnded when a walk tween finishes. Awake subscribes the actor's
		/// handler, so the actor learns where the peep stopped.
		/// </summary>
		protected event AnimationEnded animationEndedEvent;  

		// Peep attributes
		protected PeepAgeProfileTypeEnum profileType;
		protected FoodTypeEnum foodPreference;
		/// <summary>
		/// Used only if SetProfile is not called before Start.
		/// </summary>
		protected int priceTolerance = 100;

		/// <summary>
		/// False until the first Show request. That first Show only sets this flag; later Show
		/// requests make the renderers visible.
		/// </summary>
		bool alreadyInPark = false;
		private Actor actor;
		
		protected PeepThoughtEventArgs nextThought;
		protected bool isThinking;
		
		protected float peepHeight;
		
		private bool selectedForView=false;
		
		private const string MOVEMENT_AMOUNT_PROPERTY_KEY = "_MovementAmount";
		/// <summary>
		/// -1 means the value has not been captured yet. The first Hide reads the shader's real
		/// movement amount, and Walk writes it back.
		/// </summary>
		private float originalMovementAmount = -1f;
		
		public PeepThoughtEventArgs NextThought
		{
			set {nextThought = value;}
		}
		
		public bool IsThinking
		{
			get { return isThinking; }
			set { isThinking = value; }
		}
		
		public float PeepHeight
		{
			get { return peepHeight; }
			set { peepHeight = value; }
		}
		
		public bool SelectedForView
		{
			get { return selectedForView; }
		}

		/**
         * SelectForView
         * @param select
         */
		public void SetSelectedForView(bool select)
		{
			// Acting only on a change keeps repeated calls with the same value from opening a
			// second view or closing one that is not open.
			if (select && !selectedForView)
			{
				OpenPeepView();
			}
			else if (!select && selectedForView)
			{
				DebugLogger.Instance.CloseDebugWindow();
				// Must run before selectedForView is cleared below, because ClosePeepView only
				// does its work while the flag is still true.
				ClosePeepView();
			}
			
			selectedForView = select;
		}

		/**
         * Profile Methods
         */
		public PeepComponent SetProfile(PeepAgeProfileTypeEnum profileType, int price, FoodTypeEnum foodPreference)
		{
			// The values are only stored here and are handed to the actor in Start, so this must
			// be called before Start runs. It returns this for chaining.
			this.profileType = profileType;
			priceTolerance = price;
			this.foodPreference = foodPreference;
			
			return this;
		}
		
		public PeepAgeProfileTypeEnum PeepProfileType
		{
			get
			{
				return profileType;
			}
		}
		
		public int PriceTolerance
		{
			get
			{
				return priceTolerance;
			} 
		}
		
		public FoodTypeEnum FoodPreference
		{
			get
			{
				return foodPreference;
			} 
		}

		/**
         * Debug methods
         */
		public float Fun
		{
			get
			{
				return actor.PeepNeeds.Fun;
			}
		}
		
		public float Satiety
		{
			get
			{
				return actor.PeepNeeds.Satiety;
			}
		}
		
		public float Hygiene
		{
			get
			{
				return actor.PeepNeeds.Hygiene;
			}
		}

		
		public void Awake() 
		{
			// The actor starts at the object's local position, converted to the AI math vector
			// type, and gets the current park's entity map.
			actor = new Actor((Evrivik.RCTM.Core.AI.Math.Vector3)gameObject.transform.localPosition, ParkManager.currentPark.GetParkEntitiesMap(), name, Actor.ActorType.Normal);
			nextThought = null;
			isThinking = false;
			actor.AddAnimationCallHandler(new AnimationCall(AnimateCallHandler));
			actor.AddExpressIdeaHandler(new ExpressIdea(ExpressIdeaHandler));
			animationEndedEvent += actor.AnimationEventHandler;
		}

		public void Start()
		{
			actor.VirtualPeep = false;
			
			// The profile fields are pushed to the actor before Initialize, so any SetProfile call
			// has to happen before this point.
			actor.SetProfile(profileType, priceTolerance, foodPreference);
			
			actor.Initialize();

			alreadyInPark = false;
			//animation handling
			AnimateEventArgs anim = new AnimateEventArgs();
			anim.type = AnimateEventArgs.AnimType.Hide;
			
			actor.Animate(anim);
			
			EventSystem.Register(this, typeof(GameStateEvent));
		}

		public void RandomizeLifeParameters()
		{
			actor.RandomizeLifeParameters();
		}
		
		public void Update() {
			actor.Update();
			
			// Unity defers Destroy until the end of the frame, so the thought check below still
			// runs this frame.
			if(actor.Finalized)
			{
				ParkManager.currentPark.PeepSpawner.Despawn(this);
				UnityEngine.Object.Destroy(gameObject);
			}

			// A pending thought waits here until the current bubble is gone; isThinking is set
			// from outside through IsThinking.
			if (nextThought!=null && !isThinking)
			{
				PeepsThoughtsDisplayManager.Instance.CreateThoughtBubble(this, nextThought);
				nextThought = null;
			}
		}

		public void OnDestroy()
		{
			EventSystem.Unregister(this, typeof(GameStateEvent));

			//Close peep view
			if (selectedForView)
			{
				ClosePeepView();
			}
			actor.RemoveAnimationCallHandler(new AnimationCall(AnimateCallHandler));
			actor.RemoveExpressIdeaHandler(new ExpressIdea(ExpressIdeaHandler));
			animationEndedEvent -= actor.AnimationEventHandler;

			//Kill tween
			gameObject.transform.DOKill();
			actor.Dispose ();
		}

		protected void OpenPeepView()
		{
			PeepViewData peepData = new PeepViewData();
			peepData.peepComponent = this;
			
			ViewManager.Instance.AddView(ViewID.PeepView, peepData);
			DebugLogger.Instance.OpenDebugWindow(DebugLogger.DebugMsgType.SinglePeepMsg, actor);
			
			
			// A thin tile is parented to the peep under the name SelectionBlock, which
			// ClosePeepView looks up to remove it.
			GameObject block = GameObject.Instantiate(Resources.Load<GameObject>("World_Tile")) as GameObject;
			block.name = "SelectionBlock";
			block.GetComponent<world_tile>().makeTile(0.1f, 3);
			block.transform.position = gameObject.transform.position;
			block.transform.parent = gameObject.transform;
		}
		
		protected void ClosePeepView()
		{
			if (selectedForView)
			{
				//Destroy selection block
				GameObject block = gameObject.transform.FindChild("SelectionBlock").gameObject;
				if (block!=null)
				{
					Object.Destroy(block);
				}
				
				if (ViewManager.Instance.IsActiveView(ViewID.PeepView))
				{
					ViewManager.Instance.RemoveView(ViewID.PeepView, null, false);
				}
			}
		}


		/**
         * Satisfaction Needs Calculation
         */
		public float GetPeepSatisfaction()
		{
			return actor.GetSatisfaction();
		}

		public Actor.PeepSatisfactionState GetStatisfactionState()
		{
			return actor.GetStatisfactionState();
		}
		
		/**
         * Animates peeps too
         * @param args
         */
		protected void AnimateCallHandler(System.EventArgs args)
		{
			lock (this)
			{
				AnimateEventArgs anim = (AnimateEventArgs)args;
				
				if (anim == null)
				{
					return;
				}
				
				switch(anim.type)
				{
				//Walking
				case AnimateEventArgs.AnimType.Walk:
					// Restores the movement amount captured by the first Hide to every renderer
					// that has the property, and makes all renderers visible before the tween
					// starts.
					Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>(true);
					for(int i = renderers.Length, j = 0; j < i; j++)
					{
						if(renderers[j].material.HasProperty(MOVEMENT_AMOUNT_PROPERTY_KEY))
						{
							renderers[j].material.SetFloat(MOVEMENT_AMOUNT_PROPERTY_KEY, originalMovementAmount);			
						}
						
						renderers[j].enabled = true;
					}
					
					// The path points are converted to Unity vectors and followed at constant
					// speed for anim.duration seconds. On completion, AnimationEnded reports the
					// final position.
					gameObject.transform.DOLocalPath(System.Array.ConvertAll(anim.path, entry => (UnityEngine.Vector3) entry), anim.duration, PathType.Linear, PathMode.Full3D)
						.SetEase(Ease.Linear).SetLookAt(0.0f).OnComplete(()=>AnimationEnded());
					break;
					//Showing peep on world
				case AnimateEventArgs.AnimType.Show:
					// The first Show is absorbed, because the peep is still hidden from Start.
					// Later Shows reveal the renderers with a movement amount of zero, so the peep
					// appears standing still.
					if(alreadyInPark)
					{
						Renderer[] rendererArray = gameObject.GetComponentsInChildren<Renderer>(true);
						for(int i = rendererArray.Length, j = 0; j < i; j++)
						{
							if(rendererArray[j].material.HasProperty(MOVEMENT_AMOUNT_PROPERTY_KEY))
							{
								rendererArray[j].material.SetFloat(MOVEMENT_AMOUNT_PROPERTY_KEY, 0f);			
							}
							
							rendererArray[j].enabled = true;
						}
					}
					else
					{
						alreadyInPark = true;
					}
					break;
					//Hide peep from world
				case AnimateEventArgs.AnimType.Hide:
					Renderer[] rendererComponents = gameObject.GetComponentsInChildren<Renderer>(true);
					int length = rendererComponents.Length;
					// Only the first renderer that has the movement property is zeroed and used to
					// capture the original value. All renderers are disabled.
					bool setMovementAmount = false;
					
					for(int i = 0; i < length; i++)
					{
						if(!setMovementAmount && rendererComponents[i].material.HasProperty(MOVEMENT_AMOUNT_PROPERTY_KEY))
						{
							if(originalMovementAmount == -1f)
							{
								originalMovementAmount = rendererComponents[i].material.GetFloat(MOVEMENT_AMOUNT_PROPERTY_KEY);
							}
							
							rendererComponents[i].material.SetFloat(MOVEMENT_AMOUNT_PROPERTY_KEY, 0f);			
							setMovementAmount = true;
						}
						rendererComponents[i].enabled = false;
					}
					break;
				}
			}
		}
		
		/**
         * @param args
         */
		protected void ExpressIdeaHandler(System.EventArgs args)
		{
			// Ideas that arrive while a bubble is showing are dropped, and a newer idea replaces
			// one still waiting in nextThought.
			if (isThinking)
			{
				return;
			}
			
			lock (this)
			{
				if (args is PeepThoughtEventArgs)
				{
					nextThought = args as PeepThoughtEventArgs;
				}
			}
		}

		protected void AnimationEnded()
		{
			AnimationEndedEventArgs animEnded = new AnimationEndedEventArgs();
			animEnded.finalPosition = gameObject.transform.localPosition;

			if (animationEndedEvent != null)
			{
				animationEndedEvent.Invoke(animEnded);
			}
		}
		
		public bool IsUsingRide()
		{
			return actor.UsingRide;
		}
		
		public void ExpressIdea(PeepThoughtEventArgs peepThought)
		{
			actor.ExpressIdea(peepThought);
		}

		#region IEventObserver implementation
		
		public void HandleEvent(System.IComparable gameEvent, object data)
		{
			// Leaving the park destroys the peep; OnDestroy then unregisters this observer.
			if (gameEvent is GameStateEvent && (GameStateEvent) gameEvent == GameStateEvent.ParkExited)
			{
				Destroy(gameObject);
			}
		}

		#endregion
	}
}
