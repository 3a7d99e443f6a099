using System.Collections;
using Evrivik.RCTM.L10N;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The missions' bubble that the HUD's mission button (Mission) opens under its BubbleGroup: one tab with the three
/// mission slots (name, progress, a button that claims a resolved mission), one tab with the weekly coaster
/// challenge, the popup of a resolved mission and the count of its reward. The static calls act on the bubble open
/// in the HUD, if any.
/// </summary>
public class MissionBubble : MonoBehaviour
{
	/// <summary>
	/// Seconds a reward count takes to run from the old value to the new one.
	/// </summary>
	private const float CEREMONY_DURATION = 1f;

	[SerializeField] private GameObject[] tabs;
	[SerializeField] private Text[] missionNames;
	[SerializeField] private Text[] missionProgress;
	[SerializeField] private Button[] missionButtons;
	[SerializeField] private Button[] skipButtons;
	[SerializeField] private GameObject popup;
	[SerializeField] private Text popupText;
	[SerializeField] private Text[] rewardTexts;
	[SerializeField] private GameObject challengePopupProgress;

	/// <summary>
	/// Null when there is no HUD or no bubble is open. The static calls then do nothing.
	/// </summary>
	private static MissionBubble Current
	{
		get
		{
			Mission hud = Mission.Instance;
			return hud != null ? hud.MissionBubble : null;
		}
	}

	void Awake()
	{
		for (int i = 0; i < missionButtons.Length; i++)
		{
			// Each listener captures its own copy of the index. Capturing i would give every
			// button the value the loop ended on.
			int pos = i;
			missionButtons[i].onClick.AddListener(() => MissionPrefabPressed(pos));
		}
		for (int i = 0; i < skipButtons.Length; i++)
		{
			int pos = i;
			skipButtons[i].onClick.AddListener(() => MissionManager.Instance.CompleteMission(pos)); // for its tickets
		}
		popup.SetActive(false);
	}

	void Update()
	{
		// Runs every frame, so names, progress and buttons follow the manager without any event.
		RefreshSlots();
	}

	private void RefreshSlots()
	{
		// The slot count comes from missionNames. The other arrays may be shorter, so each one is
		// checked against its own length.
		for (int pos = 0; pos < missionNames.Length; pos++)
		{
			MissionItem mission = MissionManager.Instance.GetMissionAtPos(pos);
			// A slot with no mission or no table hides its name and skips the rest. Its progress
			// and buttons keep their last state.
			bool shown = mission != null && mission.MissionTable != null;
			missionNames[pos].gameObject.SetActive(shown);
			if (!shown)
			{
				continue;
			}
			missionNames[pos].text = MissionManager.Instance.GetMissionDisplayNameAtPos(pos);
			if (pos < missionProgress.Length)
			{
				missionProgress[pos].text = string.Format("{0} / {1}", mission.counter, mission.needed);
			}
			if (pos < missionButtons.Length)
			{
				// Only a resolved mission can be claimed.
				missionButtons[pos].interactable = mission.state == MissionState.Resolved;
			}
			if (pos < skipButtons.Length)
			{
				// Skip shows only for skipable missions that are not yet resolved.
				skipButtons[pos].gameObject.SetActive(mission.MissionTable.isSkipable && mission.state != MissionState.Resolved);
			}
		}
	}

	private void SelectTab(int tab)
	{
		for (int i = 0; i < tabs.Length; i++)
		{
			tabs[i].SetActive(i == tab);
		}
	}

	private void ShowPopup(int pos)
	{
		// The challenge position opens the challenge tab and hides the mission popup instead of
		// showing a name.
		if (pos == (int)MissionManager.MissionPopup.CHALLENGE)
		{
			SelectTab((int)MissionManager.MissionPrefab.CHALLENGE);
			popup.SetActive(false);
			return;
		}
		SelectTab((int)MissionManager.MissionPrefab.MISSION);
		popupText.text = MissionManager.Instance.GetMissionDisplayNameAtPos(pos);
		popup.SetActive(true);
	}

	public void CloseChallengePopupProgress()
	{
		challengePopupProgress.SetActive(false);
	}

	private IEnumerator CountReward(int pos, float from, float to)
	{
		if (pos < 0 || pos >= rewardTexts.Length)
		{
			// A slot with no reward text ends the count without writing anything.
			yield break;
		}
		Text rewardText = rewardTexts[pos];
		// From 100 to 250, t = 0.5 shows 175. The loop stops once t reaches the duration, which
		// may be short of the end, so the line after it writes the exact target.
		for (float t = 0f; t < CEREMONY_DURATION; t += Time.deltaTime)
		{
			rewardText.text = Localization.Instance.StringFormatGameCurrency(Mathf.RoundToInt(Mathf.Lerp(from, to, t / CEREMONY_DURATION)));
			yield return null;
		}
		rewardText.text = Localization.Instance.StringFormatGameCurrency(Mathf.RoundToInt(to));
	}

	/// <summary>Opens the bubble, or closes it when it is open.</summary>
	public static void OpenCloseMissionBubble()
	{
		Mission hud = Mission.Instance;
		if (hud == null)
		{
			return;
		}
		if (hud.MissionBubble != null)
		{
			CloseMissionBubble();
			return;
		}
		// Not keeping world position lets the bubble take the group's layout. The tab and slots
		// are set right away, before its first Update.
		hud.MissionBubble = Instantiate(hud.MissionBubblePrefab, hud.BubbleGroup, false);
		hud.MissionBubble.SelectTab((int)MissionManager.MissionPrefab.MISSION);
		hud.MissionBubble.RefreshSlots();
		Mission.NeedRefresh = true;
	}

	public static void CloseMissionBubble()
	{
		Mission hud = Mission.Instance;
		if (hud == null || hud.MissionBubble == null)
		{
			return;
		}
		Destroy(hud.MissionBubble.gameObject);
		// Destroy only takes effect at the end of the frame. Clearing the reference now makes
		// Current null at once, so the next call opens a new bubble.
		hud.MissionBubble = null;
		Mission.NeedRefresh = true;
	}

	/// <summary>Shows the popup of the mission last resolved while it waits for its reward.</summary>
	public static void ShowMissionPrefabPopup()
	{
		int pos = MissionManager.LastResolvedPos;
		// Negative means no resolved mission is pending. A claim sets it back to -1.
		if (pos < 0)
		{
			return;
		}
		// The challenge position checks the challenge state. Every other position checks its
		// mission slot.
		bool waiting = pos == (int)MissionManager.MissionPopup.CHALLENGE
			? ChallengeManager.Instance.CurrentChallengeState == ChallengeManager.ChallengeState.Resolved
			: MissionManager.Instance.GetMissionStateAtPos(pos) == MissionState.Resolved;
		if (waiting)
		{
			OpenMissionPrefabPopup(pos);
		}
	}

	/// <summary>Opens the bubble on the popup of the slot (MissionManager.MissionPopup).</summary>
	public static void OpenMissionPrefabPopup(int pos)
	{
		// Opens the bubble only when none is open, so this never closes it. Without a HUD, nothing
		// is shown.
		if (Current == null)
		{
			OpenCloseMissionBubble();
		}
		MissionBubble bubble = Current;
		if (bubble != null)
		{
			bubble.ShowPopup(pos);
		}
	}

	public static void SelectMissionPrefabTab(int tab)
	{
		MissionBubble bubble = Current;
		if (bubble != null)
		{
			bubble.SelectTab(tab);
		}
	}

	/// <summary>A mission slot pressed: a resolved mission gives its reward.</summary>
	public static void MissionPrefabPressed(int pos)
	{
		if (MissionManager.Instance.GetMissionStateAtPos(pos) != MissionState.Resolved)
		{
			return;
		}
		MissionBubble bubble = Current;
		if (bubble != null)
		{
			bubble.popup.SetActive(false);
		}
		// Cleared before the reward is given, so ShowMissionPrefabPopup finds nothing pending
		// afterwards.
		MissionManager.LastResolvedPos = -1;
		MissionManager.Instance.GiveReward(pos);
	}

	/// <summary>Shows the XP of the mission's reward, and the HUD's level ring takes it up.</summary>
	public static void StartMissionPrefabXpCeremony(int pos)
	{
		// The level ring is found in the scene and animated even when no bubble is open.
		Evrivik.RCTM.Player.PlayerLevel level = FindObjectOfType<Evrivik.RCTM.Player.PlayerLevel>();
		if (level != null)
		{
			level.StartRefreshLerp();
		}
		MissionBubble bubble = Current;
		MissionItem mission = MissionManager.Instance.GetMissionAtPos(pos);
		if (bubble != null && mission != null && mission.MissionTable != null && pos < bubble.rewardTexts.Length)
		{
			bubble.rewardTexts[pos].text = "+" + mission.MissionTable.rewardXp + " XP";
		}
	}

	public static void StartMissionPrefabCoinCeremony(int pos, float lastSoftCurrency, float newSoftCurrency)
	{
		MissionBubble bubble = Current;
		if (bubble != null)
		{
			// The coroutine runs on the bubble, so closing the bubble stops the count midway.
			bubble.StartCoroutine(bubble.CountReward(pos, lastSoftCurrency, newSoftCurrency));
		}
	}

	public static void StartMissionPrefabTicketCeremony(int pos, int lastHardCurrency, int newHardCurrency)
	{
		MissionBubble bubble = Current;
		if (bubble != null)
		{
			bubble.StartCoroutine(bubble.CountReward(pos, lastHardCurrency, newHardCurrency));
		}
	}
}
