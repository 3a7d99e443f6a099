/*
 * Shows whether the coaster track forms a closed loop. Awake caches two colours and two localized
 * strings once. UpdateStatus then swaps the sprite, the text colour and the text between the
 * complete and incomplete variants. Every call also dispatches a tutorial event that carries
 * "CoasterTrackIsClosed" and the new flag.
 */
using UnityEngine;
using UnityEngine.UI;
using Evrivik.RCTM.Events;

public class CoasterTrackCompletionStatusUI : MonoBehaviour {

	private bool trackIsClosed;

	private Color completeStatusTextColor;
	private Color incompleteStatusTextColor;

	private string completeStatusString;
	private string incompleteStatusString;

	[SerializeField]
	private Sprite coasterTrackCompleteSprite;

	[SerializeField]
	private Sprite coasterTrackIncompleteSprite;

	[SerializeField]
	private Text coasterTrackCompletionText;

	[SerializeField]
	private Image coasterTrackCompletionImage;

	private void Awake() {
		trackIsClosed = false;

		completeStatusTextColor = Color.white;

		incompleteStatusTextColor = Color.red;

		// The strings are read once here, so the text keeps the values fetched at Awake.
		completeStatusString = Evrivik.RCTM.L10N.Localization.Instance.GetLocalizedString ("view__coaster_builder__track_closed");

		incompleteStatusString = Evrivik.RCTM.L10N.Localization.Instance.GetLocalizedString ("view__coaster_builder__track_opened");
	}

	/// <summary>
	/// There is no change check, so passing the same flag twice redraws the UI and dispatches the
	/// tutorial event again.
	/// </summary>
	public void UpdateStatus(bool trackIsClosed) {
		this.trackIsClosed = trackIsClosed;

		if(this.trackIsClosed) {
			coasterTrackCompletionImage.sprite = coasterTrackCompleteSprite;

			coasterTrackCompletionText.color = completeStatusTextColor;

			coasterTrackCompletionText.text = completeStatusString;

			EventSystem.Dispatch(TutorialEvent.Tutorial, new object[]{"CoasterTrackIsClosed",true});
		}
		else {
			coasterTrackCompletionImage.sprite = coasterTrackIncompleteSprite;

			coasterTrackCompletionText.color = incompleteStatusTextColor;

			coasterTrackCompletionText.text = incompleteStatusString;

			EventSystem.Dispatch(TutorialEvent.Tutorial, new object[]{"CoasterTrackIsClosed",false});
		}
	}
}
