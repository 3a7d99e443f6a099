/*
 * Toggles a tooltip bubble that shows a localized name and description. A press calls
 * UI_StatTooltipPressed, which delays the toggle by one frame. While the bubble is open, it
 * listens to the input system's touch-end events, so a later touch closes it. It unsubscribes when
 * it closes.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections;

using Evrivik.RCTM.L10N;

public class StatTooltip : MonoBehaviour {
	
	[SerializeField]
	private GameObject bubble;
	[SerializeField]
	private Text tooltipName;
	[SerializeField]
	private Text tooltipDescription;
	
	private IEnumerator refreshCoroutine = null;
	
	private void Awake() {
		bubble.SetActive(false);
	}
	
	private void RegisterInputEvents() {
		InputSystem.onSingleTouchEnded += OnSingleTouchEndedHandler;
		InputSystem.onUiSingleTouchEnded += OnSingleTouchEndedHandler;
	}
	
	private void UnregisterInputEvents() {
		InputSystem.onSingleTouchEnded -= OnSingleTouchEndedHandler;
		InputSystem.onUiSingleTouchEnded -= OnSingleTouchEndedHandler;
	}
	
	private void OnSingleTouchEndedHandler() {
		//Close on press outside
		UI_StatTooltipPressed();
	}
	
	public void UI_StatTooltipPressed() {
		// Only one delayed toggle can be pending at a time; further calls before it runs are
		// ignored.
		if (refreshCoroutine == null) {
			refreshCoroutine = DelayRefresh();
			Copper.Utils.CoroutineRunner.RunCoroutine(refreshCoroutine);
		}
	}
	
	private IEnumerator DelayRefresh() {
		yield return null;
		Refresh();
		// Clearing the field after Refresh lets the next press schedule a new toggle.
		refreshCoroutine = null;
	}
	
	private void Refresh() {
		if (!bubble.activeSelf) {
			bubble.SetActive(true);
			RegisterInputEvents();
		} else {
			UnregisterInputEvents();
			bubble.SetActive(false);
		}
	}
	
	public void SetString(string title, string description) {
		//Populate string from parent value
		tooltipName.text = Localization.Instance.GetLocalizedString(title);
		tooltipDescription.text = Localization.Instance.GetLocalizedString(description);
	}
	
}
