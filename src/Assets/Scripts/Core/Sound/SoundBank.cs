/*
 * An asset holding every audio clip reference the game plays, grouped under inspector headers.
 * Scripts reach it through SoundManager.Instance.SoundBank: AmbiencePlayer uses the wind and crowd
 * clips, CarHornEasterEgg uses the three horns, and PlaySoundOnDrag uses ListScroll. Any field
 * left unassigned in the asset is null.
 */
using UnityEngine;

namespace Evrivik.RCTM.Sound
{
	public class SoundBank : ScriptableObject 
	{
		[Header("Background Music")]
		public AudioClip ParkBGM;

		[Header("PARK Sounds")]
		public AudioClip WindAmbience;
		public AudioClip ParkCrowdAmbience;
		public AudioClip UnhappyPeep;
		public AudioClip HappyPeep;
		public AudioClip TrainStation;

		[Header("HUD Sounds")]
		public AudioClip ButtonClick;
		public AudioClip Negation;
		public AudioClip PopupOpen;
		public AudioClip PopupClose;
		public AudioClip MenuOpen;
		public AudioClip MenuClose;
		public AudioClip XpCollect;
		public AudioClip CoinsCollect;
		public AudioClip TicketCollect;
		public AudioClip ProgressBar;
		public AudioClip CardSlide;
		/// <summary>
		/// Played by PlaySoundOnDrag at full volume when a drag starts.
		/// </summary>
		public AudioClip ListScroll;
		public AudioClip TabSelect;
		public AudioClip HeartCollect;

		[Header ("SPECIAL Sounds")]
		public AudioClip LevelUp;
		public AudioClip LevelUpFireworks;
		public AudioClip CardUpgrade;
		public AudioClip CardUpgradeFireworks;
		public AudioClip StatsPopIn;
		public AudioClip NumberIncrement;

		public AudioClip PackOpening;
		public AudioClip FlippedCardCommon;
		public AudioClip FlippedCardRare;
		public AudioClip FlippedCardEpic;
		public AudioClip FlippedCardLegendary;
		public AudioClip FlippedCardCommonNew;
		public AudioClip FlippedCardRareNew;
		public AudioClip FlippedCardEpicNew;
		public AudioClip FlippedCardLegendaryNew;
		public AudioClip CardTap;

		public AudioClip MissionNotif;
		public AudioClip ClaimReward;

		[Header ("RIDE Sounds")]
		public AudioClip Select;
		public AudioClip Lift;
		public AudioClip Drop;
		public AudioClip Rotate;
		public AudioClip Delete;
		public AudioClip Opening;
		public AudioClip Repair;

		public AudioClip Broken3D;
		public AudioClip ChaChing3D;
		public AudioClip ToiletFlush3D;

		[Header ("COASTER Sounds")]
		public AudioClip Scream;
		public AudioClip ChainLift;
		public AudioClip MetallicFriction;
		public AudioClip WoodenFriction;

		public AudioClip NodeDrag;
		public AudioClip CoasterSnap;
		public AudioClip NodeSelect;
		public AudioClip NodeRemove;

		[Header ("TERRAFORMING Sounds")]
		public AudioClip PathPlacing;
		public AudioClip GrassPlacing;
		public AudioClip InvalidPlacing;
		public AudioClip NewLand;

		[Header ("EASTER EGG Sounds")]
		public AudioClip CarHorn01;
		public AudioClip CarHorn02;
		public AudioClip CarHorn03;
	}
}
