/*
 * A settings button that shows one of two texts and images depending on an on/off state.
 * SettingsDialog calls Init and then raises InitEvent with the button's GameObject; the state is
 * later applied through SetEnabled.
 */
using System;
using Mitosis;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

[Serializable]
public class SettingsButtonEvent : UnityEvent<GameObject>
{
}

[RequireComponent(typeof(Button))]
[Serializable]
public class SettingsButton : DisposableBehaviour
{
	public Button Button;

	public TextMeshProUGUI Text;

	public Image EnabledImg;

	public GameObject DisabledImg;

	public bool IsToggle;

	public SettingsButtonEvent InitEvent = new SettingsButtonEvent();

	private Sprite _normalSprite;

	private Sprite _pressedSprite;

	private string _EnabledText = string.Empty;

	private string _DisabledText = string.Empty;

	public void Init()
	{
		// Caches the authored sprites once so later SetEnabled calls can swap between them.
		if (!_normalSprite)
		{
			_normalSprite = Button.gameObject.GetComponent<Image>().sprite;
		}
		if (!_pressedSprite)
		{
			_pressedSprite = Button.spriteState.pressedSprite;
		}
	}

	public void SetButtonText(string enabledText, string disabledText)
	{
		_EnabledText = enabledText;
		_DisabledText = disabledText;
	}

	public void SetEnabled(bool enabled)
	{
		if ((bool)Text)
		{
			// Both texts are empty until SetButtonText runs, so a button that is never given texts
			// shows an empty label.
			Text.SetText(enabled ? _EnabledText : _DisabledText);
		}
		if (IsToggle)
		{
			// A toggle looks pressed while it is off.
			Button.gameObject.GetComponent<Image>().sprite = (enabled ? _normalSprite : _pressedSprite);
		}
		if ((bool)DisabledImg)
		{
			DisabledImg.SetActive(!enabled);
		}
		if ((bool)EnabledImg)
		{
			EnabledImg.gameObject.SetActive(enabled);
		}
	}

	protected override void CustomDispose()
	{
	}
}
