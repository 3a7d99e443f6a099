/*
 * A UI row pairing a label, an editable input field and a text that shows a real value.
 */
using UnityEngine;
using UnityEngine.UI;

public class LabelInputEntry : MonoBehaviour
{
	[SerializeField]
	private Text label;

	[SerializeField]
	private InputField value;

	[SerializeField]
	private Text realValue;

	public float Value
	{
		get
		{
			// float.Parse uses the current culture and throws on empty or non-numeric text.
			return float.Parse(this.value.text.ToString());
		}
	}

	public string Label
	{
		get
		{
			return this.label.text.ToString();
		}
	}

	public string RealValue
	{
		get
		{
			return this.realValue.text.ToString();
		}
		set
		{
			this.realValue.text = value;
		}
	}

	public void Initialize(string name, float initialValue)
	{
		this.label.text = name;
		// Written with the same current-culture formatting that Value parses, so an untouched
		// field reads back.
		this.value.text = initialValue.ToString();
	}
}
