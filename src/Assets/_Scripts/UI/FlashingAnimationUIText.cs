/*
 * Makes a Text blink between originalColor and tintColor. StartHighlightAnimation stops any
 * running loop and then runs the HightlightGameObject coroutine through CoroutineRunner. The
 * coroutine blends the RGB channels linearly over half a second, swaps start and end, and repeats
 * until StopHighlightAnimation stops it and restores originalColor.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Copper.Utils;

[RequireComponent(typeof(Text))]
	public class FlashingAnimationUIText : MonoBehaviour {
		[SerializeField]
		private Color tintColor;
		[SerializeField]
		private Color originalColor;
	private Text textObject;
		/// <summary>
		/// Holds the exact enumerator so it can be stopped later; null means no highlight is
		/// running.
		/// </summary>
		private IEnumerator highlightAnimationCoroutine;

		public void Awake() {
			textObject = gameObject.GetComponent<Text>();
		}

		private IEnumerator HightlightGameObject () {
			var totalTime = 0.5f;
			var timeElapsed = 0f;
			var redStartValue = originalColor.r;
			var redEndValue = tintColor.r;
			var greenStartValue = originalColor.g;
			var greenEndValue = tintColor.g;
			var blueStartValue = originalColor.b;
			var blueEndValue = tintColor.b;

			while (true) {
				timeElapsed += Time.deltaTime;
				// At the end of each half-second leg the endpoints swap, so the next leg runs in
				// reverse: original to tint, then tint back to original. Alpha is fixed at 1
				// throughout.
				if (timeElapsed >= totalTime) {
					timeElapsed = 0f;
					var temp = redStartValue;
					redStartValue = redEndValue;
					redEndValue = temp;
					temp = blueStartValue;
					blueStartValue = blueEndValue;
					blueEndValue = temp;
					temp = greenStartValue;
					greenStartValue = greenEndValue;
					greenEndValue = temp;
				}
				var timeRatio = timeElapsed / totalTime;
				float redCurrentValue = Mathf.Lerp (redStartValue, redEndValue, timeRatio);
				float greenCurrentValue = Mathf.Lerp (greenStartValue, greenEndValue, timeRatio);
				float blueCurrentValue = Mathf.Lerp (blueStartValue, blueEndValue, timeRatio); 
				SetTintColor (new Color (redCurrentValue, greenCurrentValue, blueCurrentValue, 1f));
				yield return null;
			}
		}
		
		public void StartHighlightAnimation(){
			StopHighlightAnimation();
			highlightAnimationCoroutine = HightlightGameObject();
			CoroutineRunner.RunCoroutine(highlightAnimationCoroutine);
		}
		
		public void StopHighlightAnimation() {
			if (highlightAnimationCoroutine != null) {
				CoroutineRunner.StopCoroutine(highlightAnimationCoroutine);
				highlightAnimationCoroutine = null;
				SetTintColor(originalColor);
			}
		}
		
		/// <summary>
		/// Restores the colour without stopping a running highlight, which overwrites it on its
		/// next frame.
		/// </summary>
		public void RemoveTint() {
			SetTintColor(originalColor);
		}
		
		private void SetTintColor(Color colorToTint) {
			// Skips the write when the Text is missing or destroyed.
			if(textObject){
				textObject.color = colorToTint;
			} 
		}
	}
