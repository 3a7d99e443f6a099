/*
 * Shows a short warning that removes itself: UpdateView sets the text and Start launches
 * CloseMessage, which plays a sound, waits two seconds, fades text and backdrop to transparent
 * over about a second and removes the view. The coroutine handle and last warning text are static,
 * shared by every instance, so Start stops the stored coroutine before storing its own, and the
 * sound is skipped when the same text repeats.
 */
using UnityEngine;
using UnityEngine.UI;
using Copper.Module.ViewManagerSystem;

using System.Collections;
using System.Collections.Generic;
using Evrivik.RCTM.MemoryManagement;
using Evrivik.RCTM.Sound;

public class GameWarningMessageView : Evrivik.RCTM.Views.BaseView {

	[SerializeField]
	private Image backImage;
	[SerializeField]
	private Text warningText;

    private static IEnumerator closeMessageCoroutine;

    /// <summary>
    /// Text that last played the sound; cleared once a message finishes.
    /// </summary>
    private static string lastWarning = null;

	public GameWarningMessageView () { }

    public void Start() {
        if (closeMessageCoroutine != null) {
            StopCoroutine(closeMessageCoroutine);
        }

        closeMessageCoroutine = CloseMessage();
        StartCoroutine(closeMessageCoroutine);
    }

    public override void UpdateView(object data) {
		if (data != null) {
			string message = (string)data;

            if (warningText != null) {
                warningText.text = message;
            }
		}
    }

	private IEnumerator CloseMessage() {
        // Repeating the same text while a warning is pending plays no second sound.
        if (warningText != null && warningText.text != lastWarning) {
            lastWarning = warningText.text;
            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.Negation);
        }

        yield return new WaitForSeconds(2);

		if (warningText != null) {
			float lerpTime = 0f;
			float lerpDuration = 1f;

			Color startTextColor = warningText.color;
			// Only alpha changes, so the fade keeps the original colour.
			Color targetTextColor = new Color( startTextColor.r, startTextColor.g, startTextColor.b, 0f);
			Color startImageColor = backImage.color;
			Color targetImageColor = new Color( startImageColor.r, startImageColor.g, startImageColor.b, 0f);

			while ( lerpTime < lerpDuration ) {
				lerpTime += Time.deltaTime;
				// Example: after 0.5 s t is 0.5 and alpha is halfway; Color.Lerp clamps t, so
				// overshooting 1 ends fully transparent.
				warningText.color = Color.Lerp(startTextColor, targetTextColor, lerpTime / lerpDuration);
				backImage.color = Color.Lerp(startImageColor, targetImageColor, lerpTime / lerpDuration);

				yield return null;
			}
		}

        ViewManager.Instance.RemoveView(viewID);

        // Resetting the statics lets the next warning play its sound even with the same text.
        closeMessageCoroutine = null;
        lastWarning = null;
	}

    public override void TransitionIn(ViewTransitionComplete onInComplete) {
        base.TransitionIn(onInComplete);
    }
}
