/*
 * Makes a renderer's material colour pulse between its starting colour and a serialized tint, half
 * a second in each direction. The pulse runs as a coroutine started through CoroutineRunner
 * instead of this component. StartHighlightAnimation restarts the pulse, while
 * StopHighlightAnimation and RemoveTint restore the starting colour. OnDestroy stops the coroutine
 * without changing the colour.
 */
using System.Collections;
using Copper.Utils;
using UnityEngine;

[RequireComponent( typeof(Renderer) )]
public class FlashingAnimation : MonoBehaviour
{
	[SerializeField]
	Color tintColor;

	/// <summary>
	/// Awake overwrites this with the material's current colour, so any value set in the inspector
	/// is replaced.
	/// </summary>
	[SerializeField]
	Color originalColor;

	Renderer objectRenderer;

	IEnumerator highlightAnimationCoroutine;

	public void Awake()
	{
		// In Unity, reading renderer.material gives this renderer its own material instance, so
		// tinting does not affect other objects.
		this.objectRenderer = this.GetComponent<Renderer>();

		this.originalColor = this.objectRenderer.material.color;
	}

	IEnumerator HightlightGameObject()
	{
		// Each sweep lasts 0.5 seconds and the direction flips after every sweep, so one full
		// tint-and-back cycle takes 1 second.
		float totalTime = 0.5f;
		float timeElapsed = 0;

		float redStartValue = originalColor.r;
		float redEndValue = tintColor.r;

		float greenStartValue = originalColor.g;
		float greenEndValue = tintColor.g;

		float blueStartValue = originalColor.b;
		float blueEndValue = tintColor.b;

		//Lerp the original colour to the tinted colour and back again repeatedly
		while(true)
		{
			timeElapsed += Time.deltaTime;

			// On each flip, the elapsed time resets to 0 and any overshoot past 0.5 seconds is
			// discarded.
			if(timeElapsed >= totalTime)
			{
				timeElapsed = 0;

				// Reverse the target values
				float temp = redStartValue;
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

			float redCurrentValue = Mathf.Lerp( redStartValue, redEndValue, timeRatio );
			float greenCurrentValue = Mathf.Lerp( greenStartValue, greenEndValue, timeRatio );
			float blueCurrentValue = Mathf.Lerp( blueStartValue, blueEndValue, timeRatio );

			// Alpha is forced to 1, whatever the alpha of either colour.
			this.SetTintColor(new Color( redCurrentValue, greenCurrentValue, blueCurrentValue, 1 ) );

			yield return null;
		}
	}

	public void StartHighlightAnimation()
	{
		// Stopping first ensures that only one coroutine drives the colour, and it resets the
		// colour to the original.
		this.StopHighlightAnimation();

		highlightAnimationCoroutine = HightlightGameObject();
		CoroutineRunner.RunCoroutine( highlightAnimationCoroutine );
	}

	public void StopHighlightAnimation()
	{
		if(highlightAnimationCoroutine != null)
		{
			CoroutineRunner.StopCoroutine( highlightAnimationCoroutine );
			highlightAnimationCoroutine = null;
			this.SetTintColor( this.originalColor );
		}
	}

	void OnDestroy()
	{
		if(highlightAnimationCoroutine != null)
		{
			CoroutineRunner.StopCoroutine( highlightAnimationCoroutine );
			highlightAnimationCoroutine = null;
		}
	}

	public void RemoveTint()
	{
		this.SetTintColor( this.originalColor );
	}

	void SetTintColor( Color colorToTint )
	{
		this.objectRenderer.material.color = colorToTint;
	}
}
