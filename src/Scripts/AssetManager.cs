/*
 * Plays the shared button-click sound on click, skipped while any other sound effect is still
 * playing.
 */
using UnityEngine;

public class ButtonClick : MonoBehaviour
{
    public void OnClick()
    {
        if (!Evrivik.RCTM.Sound.SoundManager.Instance.IsSoundFXPlaying())
        {
            Evrivik.RCTM.Sound.SoundManager.Instance.PlaySoundFX(Evrivik.RCTM.Sound.SoundManager.Instance.SoundBank.ButtonClick);
        }
    }
}
