/*
 * Pops up a coin-amount label that follows a world position on screen. Initialize stores the
 * anchor, formats the amount and activates the object, and OnEnable then plays the feedback
 * animation. LateUpdate projects the anchor through the main camera each frame. The animation
 * event AnimEvent_ResetFeedbackObject clears the anchor and deactivates the object so it can be
 * reused.
 */
using UnityEngine;
using UnityEngine.UI;

using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Events;

public class CoinsCollectedUIFeedback : MonoBehaviour {
	
	private Animator animator;

	[SerializeField]
	private Text amountText;

	/// <summary>
	/// A null anchor means nothing to follow, and LateUpdate leaves the position alone.
	/// </summary>
	private Vector3? anchorPosition;

	protected void Awake() {
		animator = gameObject.GetComponent<Animator>();

		gameObject.SetActive(false);
	}

	public void OnEnable() {
		animator.Play("anim_UI_CollectedCoinsFeedback");
	}

	public void AnimEvent_ResetFeedbackObject() {
		if (gameObject != null) {
			anchorPosition = null;
			gameObject.SetActive(false);
		}
	}

	public void Initialize(Vector3 anchorPosition, int amount) {
		this.anchorPosition = anchorPosition;

		amountText.text = Localization.Instance.StringFormatGameCurrency(amount);

		gameObject.SetActive(true);
	}

	protected void LateUpdate(){
		if (anchorPosition != null) {
			gameObject.transform.position = Camera.main.WorldToScreenPoint (anchorPosition.Value);
		}
	}
}
