/*
 * Popup for a trophy upgrade: UpdateView takes a CardPack and shows its first card's entity image,
 * loaded with the "Items/ItemImages/" prefix; other data, an empty pack or a missing image keeps
 * the current sprite. Closing, by button or back, removes the view, sends the "ClaimTrophy"
 * tutorial event, clears the pack ceremony lock and checks tickets.
 */
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.MemoryManagement;
using Evrivik.RCTM.Views;
using UnityEngine;
using UnityEngine.UI;

public class TrophyUpgradePopupView : BaseView {
	[SerializeField] private Image image;

	public override void TransitionIn (Copper.Module.ViewManagerSystem.ViewTransitionComplete onInComplete)
	{
		OnBackButtonPressed = UI_CloseView;

		base.TransitionIn(onInComplete);
	}

	public override void UpdateView (object data)
	{
		if (data != null && data is CardPack) {
			CardPack pack = (CardPack)data;
			if (image != null && pack != null && pack.cards.Count > 0) {
				var entityData = pack.cards [0].entityData;
				if (entityData != null) {
					var sprite = entityData.GetImage ("Items/ItemImages/");
					// Unity's bool conversion is false for a null or destroyed sprite.
					if (sprite) {
						image.sprite = sprite ;
					}
				}
			}
		}
	}

	public void UI_CloseView() {
		MemoryCleaner.CleanMemory();

		ViewManager.Instance.RemoveView(ViewID.TrophyUpgradePopupView, null);
		EventSystem.Dispatch(TutorialEvent.Tutorial, "ClaimTrophy");
		MainHUDView.triggerOpenPackCeremonyLock = false;
		TutorialView.CheckOnEnoughTicket();
	}
}
