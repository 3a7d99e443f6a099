/*
 * Drives a HUD mission button: it shows a count badge for new missions and a new challenge, and a
 * check mark when a mission or the challenge is resolved. Game-state events set an in-park flag,
 * and MissionManager is updated each frame only while that flag is true. Setting the static
 * NeedRefresh flag requests a badge rebuild, which runs once in the next LateUpdate. Start runs a
 * forced refresh.
 */
using UnityEngine;
using UnityEngine.UI;

public class Mission : MonoBehaviour, Evrivik.RCTM.Events.IEventObserver
{
    [SerializeField] private Button hudButton;
    public Image check;
    public GameObject badge;
    [SerializeField] private Text badgeText;
    public Transform BubbleGroup;
    public MissionBubble MissionBubblePrefab;

    [System.NonSerialized] public MissionBubble MissionBubble;

    public static bool NeedRefresh = false;

    private bool inPark;

    private static Mission instance;

    /// <summary>
    /// Returns null while the object is inactive in the hierarchy, so callers must null-check even
    /// after Awake has run.
    /// </summary>
    public static Mission Instance
    {
        get
        {
            if (instance != null && instance.gameObject.activeInHierarchy)
            {
                return instance;
            }
            return null;
        }
    }

    void Awake()
    {
        // The most recent Awake wins, so a second Mission replaces the stored reference.
        instance = this;

        // Must stay paired with the Unregister call in OnDestroy for the same event type.
        Evrivik.RCTM.Events.EventSystem.Register(this, typeof(Evrivik.RCTM.GameState.GameStateEvent));
    }

    void Start()
    {
        // Gives the badge and check mark correct values before anything sets NeedRefresh.
        RefreshDirectly(true);
        global::MissionBubble.ShowMissionPrefabPopup();
    }

    public void OnDestroy()
    {
        Evrivik.RCTM.Events.EventSystem.Unregister(this, typeof(Evrivik.RCTM.GameState.GameStateEvent));
    }

    public void HandleEvent(System.IComparable gameEvent, object data)
    {
        if (gameEvent is Evrivik.RCTM.GameState.GameStateEvent)
        {
            Evrivik.RCTM.GameState.GameStateEvent stateEvent = (Evrivik.RCTM.GameState.GameStateEvent)gameEvent;

            // Any other GameStateEvent value leaves inPark unchanged.
            switch (stateEvent)
            {
                case Evrivik.RCTM.GameState.GameStateEvent.ParkEntered:
                    inPark = true;
                    break;
                case Evrivik.RCTM.GameState.GameStateEvent.ParkExited:
                    inPark = false;
                    break;
            }
        }
    }

    void OnEnable()
    {
        global::MissionBubble.ShowMissionPrefabPopup();
    }

    public void Update()
    {
        if (inPark)
        {
            // Mission progress advances only while inPark is true.
            MissionManager.Instance.Update();
        }
    }

    public void LateUpdate()
    {
        if (NeedRefresh)
        {
            // Cleared before refreshing, so any number of requests within one frame produce a
            // single refresh.
            NeedRefresh = false;
            RefreshDirectly();
        }
    }

    private void RefreshDirectly(bool force = false)
    {
        // One per slot with a new badge, plus one for a new challenge; for example, two new
        // missions and a new challenge show "3".
        int count = 0;
        badge.SetActive(false);

        bool anyActiveItem = false;

        // Only slots 0 to 2 are read.
        for (int i = 0; i < 3; i++)
        {
            MissionItem mission = MissionManager.Instance.GetMissionAtPos(i);
            if (mission != null && mission.hasNewBadge)
            {
                count++;
            }
        }

        if (ChallengeManager.Instance.CurrentChallengeState == ChallengeManager.ChallengeState.New)
        {
            count++;
        }

        // While a bubble is open, the badge stays hidden because it was switched off above.
        if (count > 0 && MissionBubble == null)
        {
            badgeText.text = count.ToString();
            badge.SetActive(true);

            if (MissionBubble)
            {
                MissionBubble.CloseChallengePopupProgress();
            }
        }
        if (anyActiveItem && MissionBubble == null)
        {
            hudButton.GetComponent<JumpingFeedback>().enabled = true;
        }
        else
        {
            hudButton.GetComponent<JumpingFeedback>().enabled = false;
        }
        RefreshRedBadge();
    }

    public void RefreshRedBadge()
    {
        int nbResolved = 0;

        for (int i = 0; i < 3; i++)
        {
            MissionState? state = MissionManager.Instance.GetMissionStateAtPos(i);

            // The check shows if any of the three slots is resolved or if the challenge is
            // resolved.
            if (state == MissionState.Resolved && state != null)
            {
                nbResolved++;
            }
        }

        if (nbResolved > 0 || ChallengeManager.Instance.CurrentChallengeState == ChallengeManager.ChallengeState.Resolved)
        {
            // The GameObject and the Image component are toggled together.
            check.gameObject.SetActive(true);
            check.enabled = true;

            if (MissionBubble != null)
            {
                MissionBubble.CloseChallengePopupProgress();
            }
        }
        else
        {
            check.gameObject.SetActive(false);
            check.enabled = false;
        }
    }

    public void OpenCloseBubble()
    {
        global::MissionBubble.OpenCloseMissionBubble();
    }
}
