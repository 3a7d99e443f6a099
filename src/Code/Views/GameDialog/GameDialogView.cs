/*
 * Fills a generic dialog from a GameDialog payload and runs its callbacks. UpdateView copies each
 * payload field into the matching UI element, skipping elements not assigned in the inspector, and
 * decides what the back button does. CloseDialog and AcceptDialog invoke the stored callback with
 * its data, then remove the view by viewId; that id defaults to GameDialogView but a payload can
 * supply another, so the same class can serve other registered dialogs. Opening plays a sound, and
 * closing cleans memory before playing one.
 */
using UnityEngine;
using UnityEngine.UI;


using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.MemoryManagement;

public class GameDialogView : Evrivik.RCTM.Views.BaseView {

	[SerializeField]
	private Text Title = null;
	[SerializeField]
	private Button CloseButton = null;
	[SerializeField]
	private Text Message = null;

	[SerializeField]
	private GameObject ButtonIconsGroup = null;

	[SerializeField]
	private Image Ticket = null;

	[SerializeField]
	private Image Coin = null;

	[SerializeField]
	private Text Cost = null;

	[SerializeField]
	private Button AcceptButton = null;

	private GameDialog dialog;

    /// <summary>
    /// Id handed to RemoveView; replaced by any payload whose viewId is not -1, and kept for later
    /// payloads that leave it at -1.
    /// </summary>
    protected int viewId;

	public GameDialogView () {
        viewId = (int)ViewID.GameDialogView;
    }

	public override void UpdateView (object data) {
		if (data != null) {
			// A non-null payload of any other type makes this cast throw.
			dialog = (GameDialog) data;
            if (dialog.viewId != -1) {
                viewId = dialog.viewId;
            }

            if (Title != null) {
				if (dialog.title != null) {
					Title.text = dialog.title;
					Title.enabled = true;
				} else {
					Title.enabled = false;
				}
			}

			if (CloseButton != null) {
				if (dialog.closeButtonEnabled) {
                    // With a close button the back button closes; without one it accepts, so the
                    // back button always does something.
                    OnBackButtonPressed = new InputSystem.BackButtonPressedHandler(CloseDialog);

                    CloseButton.gameObject.SetActive(true);
				} else {
                    OnBackButtonPressed = new InputSystem.BackButtonPressedHandler(AcceptDialog);

                    CloseButton.gameObject.SetActive(false);
				}

                // Registration happens only when CloseButton is assigned, so a dialog without that
                // field gets no back action.
                RegisterBackButtonAction();
            }

			if (Message != null) {
				if (dialog.message != null) {
					Message.text = dialog.message;
					Message.enabled = true;
				} else {
					Message.enabled = false;
				}
			}

			if (Ticket != null) {
				if (dialog.ticketIconEnabled) {
					Ticket.enabled = true;
				} else {
					Ticket.enabled = false;
				}
			}

			if (Coin != null) {
				if (dialog.coinIconEnabled) {
					Coin.enabled = true;
				} else {
					Coin.enabled = false;
				}
			}

			if (ButtonIconsGroup != null) {
				// The icon group is shown when either icon is on, e.g. coin only still shows it.
				ButtonIconsGroup.SetActive(dialog.ticketIconEnabled || dialog.coinIconEnabled);
			}

			if (Cost != null) {
				if (dialog.cost != null) {
					Cost.text = dialog.cost;
					Cost.gameObject.SetActive (true);
				} else {
					Cost.gameObject.SetActive (false);
				}
			}

			if (AcceptButton != null) {
				if (dialog.acceptButtonString != null) {					
					// The label is the first Text found under the accept button.
					AcceptButton.GetComponentInChildren<Text> ().text = dialog.acceptButtonString;
					AcceptButton.gameObject.SetActive (true);
				} else {
					AcceptButton.gameObject.SetActive (false);
				}
			}
		}
	}

	public void CloseDialog() {
		// Does nothing when the close button is disabled, so the back path cannot close a dialog
		// that hides it.
		if (dialog != null && dialog.closeButtonEnabled) {
			if (dialog.closeButtonCallback != null) {
				dialog.closeButtonCallback(dialog.closeButtonCallbackData);
			}

            ViewManager.Instance.RemoveView(viewId);
		}
    }

	public void AcceptDialog() {
		if (dialog != null) {
			if (dialog.acceptButtonCallback != null) {
				dialog.acceptButtonCallback (dialog.acceptButtonCallbackData);
			}

            // When false the dialog stays open after the callback runs, leaving removal to the
            // caller.
            if (dialog.shouldDismissOnButtonClicked) {
                ViewManager.Instance.RemoveView(viewId);
            }
		}
    }

    public override void TransitionIn(ViewTransitionComplete onInComplete) {
        SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupOpen);

        base.TransitionIn(onInComplete);
    }

    public override void TransitionOut(ViewTransitionComplete onOutComplete) {
        MemoryCleaner.CleanMemory();

        SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupClose);

        base.TransitionOut(onOutComplete);
    }
}

#region GameDialog

/// <summary>
/// Payload read by GameDialogView; defaults give a close button, no icons, cost or accept button,
/// and dismissal on accept.
/// </summary>
public class GameDialog {
    public int viewId = -1;

	public string message = null;
	public string title = null;

	public bool closeButtonEnabled = true;

	public bool coinIconEnabled = false;
	public bool ticketIconEnabled = false;
	public string cost = null;

	public string acceptButtonString = null;
	public object acceptButtonCallbackData = null;
	public GameDialogCallback acceptButtonCallback = null;

	public object closeButtonCallbackData = null;
	public GameDialogCallback closeButtonCallback = null;

    public bool shouldDismissOnButtonClicked = true;

    /// <summary>
    /// acceptButtonString stays null here, so the accept button is hidden.
    /// </summary>
    public GameDialog ( string message) {
		this.message = message;
	}

    /// <summary>
    /// Sets the callback but not acceptButtonString, so the accept button stays hidden unless the
    /// label is set afterwards.
    /// </summary>
    public GameDialog(int viewId, GameDialogCallback acceptButtonCallback) {
        this.viewId = viewId;
        this.acceptButtonCallback = acceptButtonCallback;
    }
}
#endregion
