using UnityEngine;
using UnityEngine.UI;

namespace Evrivik.RCTM.Player
{
    /// <summary>
    /// The bubble beside the player level that shows what the level unlocks; its images appear one by one at a level up.
    /// </summary>
    public class LevelBubble : MonoBehaviour
    {
        public Image[] img;

        /// <summary>
        /// Opens the bubble when closed, closes it when open.
        /// </summary>
        public void OpenCloseBubble()
        {
            gameObject.SetActive(!gameObject.activeSelf);
        }
    }
}
