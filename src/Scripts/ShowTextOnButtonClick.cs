using UnityEngine;
using UnityEngine.UI;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.L10N;

/// <summary>
/// Switches a button's effect off and on: while it is off, a tap on the button does not do what the button does but
/// shows the Message (a localization key) in the warning view instead.
/// </summary>
[RequireComponent(typeof(Button))]
public class ShowTextOnButtonClick : MonoBehaviour {

	public string Message;

	private Button.ButtonClickedEvent buttonEffect;

	public void SwitchButtonEffect(bool enabled) {
		Button button = GetComponent<Button>();
		if (enabled && buttonEffect != null) {
			button.onClick = buttonEffect;
			buttonEffect = null;
		} else if (!enabled && buttonEffect == null) {
			buttonEffect = button.onClick;
			button.onClick = new Button.ButtonClickedEvent();
			button.onClick.AddListener(ShowMessage);
		}
	}

	private void ShowMessage() {
		ViewManager.Instance.AddView(ViewID.GameWarningMessageView, Localization.Instance.GetLocalizedString(Message));
	}
}
