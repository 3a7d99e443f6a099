using UnityEngine;
using UnityEngine.UI;

namespace Evrivik.RCTM.Views
{
    /// <summary>
    /// One line of the social view: a friend, or a player of a leaderboard with the rank.
    /// </summary>
    public class SocialFriendData : MonoBehaviour
    {
        [SerializeField]
        private Text nameLabel;
        [SerializeField]
        private Text levelLabel;
        [SerializeField]
        private Text parkValueLabel;
        [SerializeField]
        private Text rankLabel;
        [SerializeField]
        private Image profilePicture;
        [SerializeField]
        private GameObject giftIcon;

        public Button SocialFriendButton;

        private string filter = string.Empty;

        /// <summary>The social view filter (friends, local or global leaderboard) this line belongs to.</summary>
        public string Filter { get { return filter; } }

        public void SetFilter(string newFilter)
        {
            filter = newFilter;
        }

        public void SetFriendBasicInfo(string playerName, string level, string parkValue)
        {
            nameLabel.text = playerName;
            levelLabel.text = level;
            parkValueLabel.text = parkValue;
        }

        public void SetProfilePictureSprite(Sprite sprite)
        {
            profilePicture.sprite = sprite;
        }

        /// <summary>
        /// A leaderboard line shows the player's rank and no gift.
        /// </summary>
        public void SetIsLeaderboardData(bool isLeaderboardData, int rank)
        {
            rankLabel.gameObject.SetActive(isLeaderboardData);
            rankLabel.text = isLeaderboardData ? rank.ToString() : string.Empty;
            if (isLeaderboardData)
            {
                giftIcon.SetActive(false);
            }
        }

        public void DisplayGiftIcon(bool display)
        {
            giftIcon.SetActive(display);
        }
    }
}
