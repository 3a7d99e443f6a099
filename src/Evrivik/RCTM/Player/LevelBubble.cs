using UnityEngine;
using UnityEngine.UI;

namespace Evrivik.RCTM.Player
{
    /// <summary>
    /// The bubble of the player's level (opened from the HUD's PlayerLevel, and shown in the level-up ceremony by
    /// LevelUpView): the level to reach, the XP still needed, and the images of what the next level unlocks.
    /// </summary>
    public class LevelBubble : MonoBehaviour
    {
        public Image[] img;

        [SerializeField] private GameObject bubble;
        [SerializeField] private Text nextLevel;
        [SerializeField] private Text xpLeft;

        private bool isOpen;

        /// <summary>Opens the bubble, or closes it when it is open.</summary>
        public void OpenCloseBubble()
        {
            isOpen = !isOpen;
            if (isOpen)
            {
                nextLevel.text = (Account.Instance.PlayerLevel + 1).ToString();
                xpLeft.text = Mathf.Max(0, PlayerLevel.GetXpNeeded() - Account.Instance.PlayerXP).ToString();
            }
            bubble.SetActive(isOpen);
        }
    }
}
