/*
 * Shows a screen-space thought bubble above a peep and tracks that peep every frame.
 * ConfigureThoughtBubble picks an icon sprite from the thought type, starts a timeout coroutine
 * and marks the peep as thinking. Tapping the icon swaps it for localized text, opens or refreshes
 * the peep view, may award heart currency, and dispatches achievement and mission events. A static
 * field holds the bubble whose text is showing, so opening a new one destroys the previous one,
 * and OnDestroy undoes the view, flag and heart state. ConfigureThoughtBubble must run before the
 * first LateUpdate, because a bubble with no peep destroys itself there.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.AI.Peeps.Events;
using Copper.Utils;
using System.Collections.Generic;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.AI.Peeps;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Achievements;
using Evrivik.RCTM.GeneratedEnums;
using static Evrivik.RCTM.Views.PeepView;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.L10N;

// A thought bubble goes through 2 phases. First an icon that disappears after DISPLAY_TIME seconds if it is not tapped.
// If the icon is tapped, text will appear and remain until it is dismissed with a tap.

public class PeepThoughtBubbleComponent : MonoBehaviour
{
    /// <summary>
    /// Seconds the icon phase lasts before the timeout coroutine destroys the bubble; once text is
    /// shown, StopTimer cancels this countdown.
    /// </summary>
    protected const float DISPLAY_TIME = 20.0f;

    /// <summary>
    /// Resources-relative folder prefixes; the sprite or prefab name is appended directly, so each
    /// must keep its trailing slash.
    /// </summary>
    static readonly string THOUGHT_BUBBLE_ICONS_RESOURCE_PATH = "Billboards/Peep_ThoughtBubbles/";
    static readonly string PEEP_MOOD_ICONS_RESOURCE_PATH = "PeepMoods/";
    /// <summary>
    /// Loaded from the mood icon folder in OnTextDismissed, not from its own path.
    /// </summary>
    static readonly string HEART_VFX_PREFAB_NAME = "AppreciationHeartsFX";
    
    /// <summary>
    /// Shared by all bubbles: the one whose text phase is open, or null; OnIconTapped replaces it
    /// and OnDestroy clears it only when it still points at the bubble being destroyed.
    /// </summary>
    static PeepThoughtBubbleComponent currentThoughtText;
    
    /// <summary>
    /// Kept so the message can be looked up at tap time rather than at configuration.
    /// </summary>
    protected PeepThoughtEventArgs thought;
    protected PeepComponent thinkingPeep;
    /// <summary>
    /// Handle of the coroutine running on CoroutineRunner, or null when no countdown is pending.
    /// </summary>
    protected IEnumerator thoughtBubbleTimer;

    [SerializeField] private Transform thoughtBubbleIcon;
    [SerializeField] private Image iconImg;
    [SerializeField] private Transform thoughtBubbleText;
    [SerializeField] private Text messageTxt;
    [SerializeField] private Image appreciationHeartImg;
    
    /// <summary>
    /// Set on tap and read later by OnTextDismissed, which may run after this bubble is destroyed.
    /// </summary>
    private bool hasAppreciationHeart;

    /// <summary>
    /// Both phases start hidden so nothing appears until ConfigureThoughtBubble succeeds.
    /// </summary>
    public void Awake ()
    {
        thoughtBubbleIcon.gameObject.SetActive(false);
        thoughtBubbleText.gameObject.SetActive(false);

        thinkingPeep = null;
    }

    public void ConfigureThoughtBubble(PeepComponent thinkingPeep, PeepThoughtEventArgs peepThought)
    {
        // Destroy(this) removes only this component, not the GameObject, and the method returns
        // before anything is shown.
        if(thinkingPeep == null)
        {
            Destroy(this);
            return;
        }
        
        // Several thought types share one sprite: for example CannotRideTooExpensive and
        // ParkEntranceVeryExpensive both resolve to
        // Billboards/Peep_ThoughtBubbles/Icon_Negative_Price, and any unlisted type falls back to
        // the neutral mood face.
        string iconResourcePath = string.Empty;
        switch(peepThought.type)
        {
            case PeepThoughtEventArgs.ThoughtType.DecidedToLeaveParkLowFun:
            case PeepThoughtEventArgs.ThoughtType.DecidedToLeaveParkLowHygiene:
            case PeepThoughtEventArgs.ThoughtType.DecidedToLeaveParkLowFood:
                iconResourcePath = $"{PEEP_MOOD_ICONS_RESOURCE_PATH}Peep_Mood_0_PissedOff";
                break;
			
            case PeepThoughtEventArgs.ThoughtType.ReachedCriticalConditionFun:
				iconResourcePath = $"{THOUGHT_BUBBLE_ICONS_RESOURCE_PATH}Icon_Negative_Balloon";
				break;
                
            case PeepThoughtEventArgs.ThoughtType.ReachedCriticalConditionHygiene:
				iconResourcePath = $"{THOUGHT_BUBBLE_ICONS_RESOURCE_PATH}Icon_Negative_Toilet";
				break;
			
            case PeepThoughtEventArgs.ThoughtType.ReachedCriticalConditionFood:
                iconResourcePath = $"{THOUGHT_BUBBLE_ICONS_RESOURCE_PATH}Icon_Negative_Food";
				break;

            case PeepThoughtEventArgs.ThoughtType.DecidedToLeaveParkEuphoric:
            case PeepThoughtEventArgs.ThoughtType.ReachedEuphoric:
                iconResourcePath = $"{PEEP_MOOD_ICONS_RESOURCE_PATH}Peep_Mood_5_Euphoric";
				break;

            case PeepThoughtEventArgs.ThoughtType.DecidedToLeaveParkVeryHappy:
            case PeepThoughtEventArgs.ThoughtType.ReachedVeryHappy:
                iconResourcePath = $"{PEEP_MOOD_ICONS_RESOURCE_PATH}Peep_Mood_4_VeryHappy";
                break;
                
            case PeepThoughtEventArgs.ThoughtType.DecidedToLeaveParkSlightlyHappy:
            case PeepThoughtEventArgs.ThoughtType.ReachedSlightlyHappy:
                iconResourcePath = $"{PEEP_MOOD_ICONS_RESOURCE_PATH}Peep_Mood_3_SlightlyHappy";
                break;
                
            case PeepThoughtEventArgs.ThoughtType.DecidedToLeaveParkNeutral:
            case PeepThoughtEventArgs.ThoughtType.ReachedNeutral:
                iconResourcePath = $"{PEEP_MOOD_ICONS_RESOURCE_PATH}Peep_Mood_2_Neutral";
                break;
                
            case PeepThoughtEventArgs.ThoughtType.CannotRideFullRide:
				iconResourcePath = $"{THOUGHT_BUBBLE_ICONS_RESOURCE_PATH}Icon_Negative_Full";
                break;

            case PeepThoughtEventArgs.ThoughtType.CannotRideNotConnected:
				iconResourcePath = $"{THOUGHT_BUBBLE_ICONS_RESOURCE_PATH}Icon_Negative_Access";
                break;
                
            case PeepThoughtEventArgs.ThoughtType.CannotRideBroken:
				iconResourcePath = $"{THOUGHT_BUBBLE_ICONS_RESOURCE_PATH}Icon_Negative_Broken";
                break;
                
            case PeepThoughtEventArgs.ThoughtType.CannotRideTooExpensive:
            case PeepThoughtEventArgs.ThoughtType.ParkEntranceVeryExpensive:
				iconResourcePath = $"{THOUGHT_BUBBLE_ICONS_RESOURCE_PATH}Icon_Negative_Price";
                break;
                
            case PeepThoughtEventArgs.ThoughtType.FoundGoodDeal:
            case PeepThoughtEventArgs.ThoughtType.ParkEntranceVeryCheap:
				iconResourcePath = $"{THOUGHT_BUBBLE_ICONS_RESOURCE_PATH}Icon_Positive_Price";
                break;
                
            case PeepThoughtEventArgs.ThoughtType.DecorationFeedback:
				iconResourcePath = $"{THOUGHT_BUBBLE_ICONS_RESOURCE_PATH}Icon_Positive_Decoration";
				break;
			
            case PeepThoughtEventArgs.ThoughtType.FavoriteRideFeedback:
                iconResourcePath = $"{THOUGHT_BUBBLE_ICONS_RESOURCE_PATH}Icon_Positive_Balloon";
				break;
			
            case PeepThoughtEventArgs.ThoughtType.FavoriteFoodFeedback:
                iconResourcePath = $"{THOUGHT_BUBBLE_ICONS_RESOURCE_PATH}Icon_Positive_Food";
				break;
                
            case PeepThoughtEventArgs.ThoughtType.InfoBoothCoverageLow:
                iconResourcePath = $"{THOUGHT_BUBBLE_ICONS_RESOURCE_PATH}Icon_QuestionMark";
                break;
                
            case PeepThoughtEventArgs.ThoughtType.InfoBoothCoverageHigh:
                iconResourcePath = $"{THOUGHT_BUBBLE_ICONS_RESOURCE_PATH}Icon_exclamation_blue";
                break;
                
            case PeepThoughtEventArgs.ThoughtType.MechanicBoothCoverageLow:
                iconResourcePath = $"{THOUGHT_BUBBLE_ICONS_RESOURCE_PATH}Icon_cog_red";
                break;
                
            case PeepThoughtEventArgs.ThoughtType.MechanicBoothCoverageHigh:
                iconResourcePath = $"{THOUGHT_BUBBLE_ICONS_RESOURCE_PATH}Icon_cog_blue"; 
                break;
                
            case PeepThoughtEventArgs.ThoughtType.JanitorCoverageLow:
                iconResourcePath = $"{THOUGHT_BUBBLE_ICONS_RESOURCE_PATH}trash_red";
                break;
                
            case PeepThoughtEventArgs.ThoughtType.JanitorCoverageHigh:
                iconResourcePath = $"{THOUGHT_BUBBLE_ICONS_RESOURCE_PATH}trash_blue";
                break;

            case PeepThoughtEventArgs.ThoughtType.JanitorDirtyTrigger:
                iconResourcePath = $"{THOUGHT_BUBBLE_ICONS_RESOURCE_PATH}Icon_Dirty_Red";
                break;

            default:
                iconResourcePath = $"{PEEP_MOOD_ICONS_RESOURCE_PATH}Peep_Mood_2_Neutral";
                break;
        }
        
        // Resources.Load yields null when no asset exists at the path, which leaves the image
        // without a sprite.
        Sprite thoughtSprite = Resources.Load<Sprite>(iconResourcePath);
        iconImg.sprite = thoughtSprite;
        
        thought = peepThought;
        this.thinkingPeep = thinkingPeep;
        
        StartTimer();

        // Cleared again in OnDestroy, however the bubble ends.
        this.thinkingPeep.IsThinking = true;
        this.gameObject.transform.SetAsFirstSibling();      			// We need the bubbles on top of the peeps, so passing them at the top of the hierarchy
		// Positioned before the icon is activated so it never appears for a frame at its old
		// screen position.
		UpdatePosition();
        thoughtBubbleIcon.gameObject.SetActive(true);
    }
    
    private void UpdatePosition()
    {
        if (Camera.main != null)
        {
            // Projects a point PeepHeight units above the peep into screen pixels; with no main
            // camera the bubble keeps its last position.
            transform.position = Camera.main.WorldToScreenPoint(thinkingPeep.transform.position + Vector3.up * thinkingPeep.PeepHeight);
        }
    }

    /// <summary>
    /// LateUpdate runs after all Update calls, so the bubble follows the peep's final position for
    /// the frame.
    /// </summary>
    public void LateUpdate()
    {
        if (thinkingPeep != null && !thinkingPeep.IsUsingRide())
        {
            UpdatePosition();
        }
        else
        {
            // Destroying the whole object, not just this component, triggers OnDestroy, which
            // resets the peep's thinking flag.
            Destroy(gameObject);
        }
    }

	public void OnIconTapped()
	{
        // Close the expansion icon marker if open so both aren't stepping on each other
        ParkExpansionIconMarkerManager.Instance.CloseCurrentlyOpenedIconMarker();
        
		// Closing down the previous thought text,
		if(currentThoughtText != null)
		{
			// When a message is found, currentThoughtText points at this bubble by the time the
			// deferred Destroy runs, so the old bubble's OnDestroy skips its own dismissal; the
			// heart effect is therefore started here.
			CoroutineRunner.RunCoroutine(OnTextDismissed(currentThoughtText));
			Destroy(currentThoughtText.gameObject);
		}

        // Get what the thought would be (Not taking this thought, just get what the txt should display)
        PeepThoughtString messageSpecs = PeepsThoughtsDisplayManager.Instance.GetMessageToDisplay(thought);
        // With no message spec the bubble stays in its icon phase with the timer still running,
        // yet the achievement and mission events below are still sent.
        if (messageSpecs != null)
        {
            // Fill the text bubble with message
            string thoughtMessage = Localization.Instance.GetLocalizedString(messageSpecs.stringID);
            if (thought.parkEntityThoughtAbout != null)
            {
                // The localized string is used as a format pattern, with the entity name filling
                // its {0} placeholder.
                messageTxt.text = string.Format(thoughtMessage, thought.parkEntityThoughtAbout.ParkEntityName);
            }
            else
            {
                messageTxt.text = thoughtMessage;
            }
            
            messageTxt.color = PeepsThoughtsDisplayManager.Instance.GetThoughtTextColor(messageSpecs);
            
            // Without this the timeout coroutine would destroy the text before the player taps it.
            StopTimer();
            
            thoughtBubbleIcon.gameObject.SetActive(false);
            thoughtBubbleText.gameObject.SetActive(true);
            
            // Move the thought text on top of the world so that it's visible and not fighting other icons
            this.gameObject.transform.SetAsLastSibling();
            
            PeepViewData peepViewData = new PeepViewData();
            peepViewData.peepComponent = thinkingPeep;
            // Reuses an already open peep view by sending it this peep, instead of adding a second
            // one.
            if(Copper.Module.ViewManagerSystem.ViewManager.Instance.IsActiveView((int)ViewID.PeepView))
            {
                Copper.Module.ViewManagerSystem.ViewManager.Instance.UpdateView((int)ViewID.PeepView, peepViewData);
            }
            else
            {
                Copper.Module.ViewManagerSystem.ViewManager.Instance.AddView((int)ViewID.PeepView, peepViewData);
            }
            
            currentThoughtText = this;
            
            hasAppreciationHeart = false;
            
            // Hearts need both the unlock level and a positive thought; for example heartDropRate
            // 0.25 becomes 25, and any roll below 25 awards one heart.
            if(Account.Instance.PlayerLevel >= MarketingCampaignsManager.Instance.GetLevelToUnlockHeartCurrency && messageSpecs.isPositive)
            {
                float dropRate = messageSpecs.heartDropRate * 100;
                if(dropRate > 0)
                {
                    int heartRoll = RandomNumberGenerator.Instance.Range(0, 100);
                    if(heartRoll < dropRate)
                    {
                        // For the first time a heart is received, we should mark this.
                        if(!MarketingCampaignsManager.Instance.HasReceivedFirstHeart)
                        {
                            // Flagged before dispatch so the first-heart UI event fires just once.
                            MarketingCampaignsManager.Instance.HasReceivedFirstHeart = true;
                            EventSystem.Dispatch<Evrivik.RCTM.UI.UIEvent>(Evrivik.RCTM.UI.UIEvent.FirstHeartReceived, null);
                        }
                        Wallet.Instance.AddHeartCurrency(1);
                        SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.HeartCollect, 1f);
                        hasAppreciationHeart = true;
                    }
                }
            }
            
            // The heart image shows only when a heart was awarded, and the happy or unhappy sound
            // plays only when the heart sound did not.
            appreciationHeartImg.gameObject.SetActive(hasAppreciationHeart);
            if(!hasAppreciationHeart)
            {
                if(messageSpecs.isPositive)
                {
                    SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.HappyPeep, 1f);
                }
                else
                {
                    SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.UnhappyPeep, 1f);
                }
            }
        }
    
        // Sent on every icon tap, whether or not a message was found.
        EventSystem.Dispatch<AchievementEvents>(AchievementEvents.AchievementGoal, AchievementGoalEnum.PeepBubble, 1);
    
        // Signal Mission Goal for Peep thought bubble
        EventSystem.Dispatch<MissionEnum>(MissionEnum.Mission, new MissionActionGoal(MissionActionEnum.Tap, MissionGoalEnum.ThoughtBubble));
	}

	public void OnTextTapped()
	{
        thoughtBubbleText.gameObject.SetActive(false);
        gameObject.SetActive(false);
        // OnDestroy then closes the peep view and plays any heart effect, since this bubble is the
        // current text.
        Destroy(this.gameObject);
    }

    /// <summary>
    /// Runs on CoroutineRunner, so it keeps going independently of this component's own coroutine
    /// list.
    /// </summary>
    protected IEnumerator ThoughtBubbleOnUpdate()
    {
        yield return new WaitForSeconds(DISPLAY_TIME);

        this.gameObject.SetActive(false);
        // Nulled before Destroy so that OnDestroy's StopTimer does not stop the coroutine that is
        // executing this line.
        thoughtBubbleTimer = null;
        
        Destroy(this.gameObject);
    }
    
    public void OnDestroy()
    {
        StopTimer();
        
        if(thinkingPeep != null)
        {
            thinkingPeep.IsThinking = false;
        }

        // Only the bubble whose text is open owns the peep view and the pending heart effect;
        // icon-only bubbles skip this.
        if(currentThoughtText == this)
        {
            Copper.Module.ViewManagerSystem.ViewManager.Instance.RemoveView((int)ViewID.PeepView);
            
			// Started on CoroutineRunner because coroutines started on this object would end with
			// it.
			CoroutineRunner.RunCoroutine(OnTextDismissed(this));
            
            currentThoughtText = null; 
        }
    }

    private void StartTimer ()
    {
        // Cancelling any earlier countdown keeps a single timeout per bubble if configuration runs
        // again.
        if (thoughtBubbleTimer != null)
        {
            CoroutineRunner.StopCoroutine(thoughtBubbleTimer);
        }

        thoughtBubbleTimer = ThoughtBubbleOnUpdate();
        CoroutineRunner.RunCoroutine(thoughtBubbleTimer);
    }

    private void StopTimer ()
    {
        if (thoughtBubbleTimer != null)
        {
            CoroutineRunner.StopCoroutine(thoughtBubbleTimer);
            thoughtBubbleTimer = null;
        }
    }
    
    /// <summary>
    /// Lets other code close the open text; the cleanup happens in that bubble's OnDestroy.
    /// </summary>
    public static void DismissThoughtBubbleText()
    {
        if(currentThoughtText != null)
        {
            Destroy(currentThoughtText.gameObject);
        }
    }
    
    /// <summary>
    /// Spawns the heart effect at the peep, or at the park entrance when the peep is gone, and
    /// removes it after 5 seconds; without a heart or prefab it ends at once.
    /// </summary>
    private IEnumerator OnTextDismissed(PeepThoughtBubbleComponent thoughtDismissed)
    {
        if(thoughtDismissed.hasAppreciationHeart)
        {
            GameObject heartsVFX = Resources.Load<GameObject>($"{PEEP_MOOD_ICONS_RESOURCE_PATH}{HEART_VFX_PREFAB_NAME}");
            if(heartsVFX != null)
            {
                heartsVFX = Instantiate(heartsVFX);
                if(thoughtDismissed.thinkingPeep != null && thoughtDismissed.thinkingPeep.transform != null)
                {
                    heartsVFX.transform.position = thoughtDismissed.thinkingPeep.transform.position;
                }
                else
                {
                    heartsVFX.transform.position = ParkManager.currentParkManager.GetWorld().EntranceBlock.GetEntrancePosition();
                }
                
                yield return new WaitForSeconds(5);
                
                Destroy(heartsVFX);
            }
        }
    }
}

[System.Serializable]
public class PeepThoughtString
{
	public string stringID;
	public string stringMessage;
	public bool isPositive;
	
	/// <summary>
	/// Fraction from 0 to 1 that OnIconTapped scales by 100 before comparing with its roll.
	/// </summary>
	public float heartDropRate;
}
