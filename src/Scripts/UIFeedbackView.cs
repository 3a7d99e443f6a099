using System.Collections.Generic;
using UnityEngine;
using Copper.Module.ViewManagerSystem;

/// <summary>
/// The feedback shown over the park when coins are collected: one CoinsCollectedUIFeedback element per collect, on the
/// main canvas, reused once it has played. Made on first use.
/// </summary>
public class UIFeedbackView : MonoBehaviour {

	private const string COINS_COLLECTED_PREFAB_PATH = "UI/CoinsCollectedUIFeedback";

	private static UIFeedbackView instance;

	private readonly List<CoinsCollectedUIFeedback> coinsCollectedElements = new List<CoinsCollectedUIFeedback>();

	private static UIFeedbackView Instance {
		get {
			if (instance == null) {
				GameObject go = new GameObject("UIFeedbackView", typeof(RectTransform));
				go.transform.SetParent(ViewManager.Instance.GetMainCanvas().transform, false);
				instance = go.AddComponent<UIFeedbackView>();
			}
			return instance;
		}
	}

	public static void AddCoinsCollectedUIElement(Vector3 worldPosition, int amount) {
		UIFeedbackView view = Instance;
		CoinsCollectedUIFeedback element = view.coinsCollectedElements.Find(e => !e.gameObject.activeSelf);
		if (element == null) {
			element = Instantiate(Resources.Load<CoinsCollectedUIFeedback>(COINS_COLLECTED_PREFAB_PATH), view.transform);
			view.coinsCollectedElements.Add(element);
		}
		element.Initialize(worldPosition, amount);
	}
}
