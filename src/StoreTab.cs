/*
 * One tab of the store. Populate stores the context, panel and click handler and starts the tab in
 * its inactive state. A click passes this tab's context to the handler. OnTabChanged shows the
 * active art and the panel only when the given context equals this tab's context.
 */
using Mitosis;
using UnityEngine;
using UnityEngine.UI;

public class StoreTab : MonoBehaviour
{
	public GameObject Active;
	public GameObject Inactive;

	public Image Icon;

	public StoreContextModel Context { get; private set; }

	public StorePanelView Panel { get; private set; }

	private OnClickedHandler _handler;

	public void Populate(StoreContextModel context, OnClickedHandler clickHandler, StorePanelView panel)
	{
		Context = context;
		Panel = panel;

		_handler = clickHandler;
		Icon.sprite = StoreManager.GetContextIcon(context);
		Active.SetActive(false);
		Inactive.SetActive(true);

		// The GameObject is named after its context, so each tab can be told apart in the scene
		// hierarchy.
		gameObject.name = Context.ContextName;
	}

	public void OnTabChanged(StoreContextModel context)
	{
		Active.SetActive(Context == context);
		Inactive.SetActive(Context != context);
		Panel.gameObject.SetActive(Context == context);
	}

	public void _onClicked()
	{
		GenericAudioPlayer.PlaySFX("SFX_ui_generic_confirmation");
		_handler.Invoke(Context);
	}

	public delegate void OnClickedHandler(StoreContextModel context);
}
