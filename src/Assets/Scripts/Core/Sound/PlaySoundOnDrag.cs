/*
 * Plays the list-scroll sound once each time a drag begins on this UI element.
 */
using UnityEngine;
using UnityEngine.EventSystems;

using Evrivik.RCTM.Sound;

namespace Evrivik.RCTM.Sound {
	public class PlaySoundOnDrag : MonoBehaviour, IBeginDragHandler {

		public void OnBeginDrag(PointerEventData eventData)
		{
			SoundManager.Instance.PlaySoundFX (SoundManager.Instance.SoundBank.ListScroll, 1.0f);
		}

	}
}
