/*
 * Builds a tabbed store dialog from a root store context. Each listed context that is found and
 * enabled gets a tab in the tab bar and a product panel under the product anchor. Construct must
 * run before the dialog is shown, because showing reads the tab list and the root context.
 * Activating a context, either on show or through TrySwitchTabs, tells every tab about the change
 * and sets the title to that context's store name. Closing destroys the tab and panel children, so
 * the next Construct starts from empty containers.
 */
using System.Collections.Generic;
using Mitosis;
using Quavinix;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Log = Mitosis.Log;


namespace Mitosis
{
    public class CombinedStoreDialog : OverlayUIDialog
    {
        public Button CloseButton;
        public TextMeshProUGUI Title;
		public GameObject TabBar;
        public GameObject ProductAnchor;
        public Image Scrim;

        //Goal: no more than six blocks per tab
        private const int MAX_BLOCKS = 6;
        private const string BUNDLE_ID = "commondialogs";
        private const string TAB_PREFAB_NAME = "StoreTab";
        private const string LAYOUT_PREFAB_NAME = "StoreProductLayout_3x2";

        private StoreContextModel _rootContext;
        private List<StoreTab> _tabs;
        private StoreTab _activeTab;


		public override void Construct(object[] data)
		{

			// data[0] must be a StoreContextModel; any other type gives null here, and reading
			// ContextTabs below then throws.
			_rootContext = data[0] as StoreContextModel;
			_tabs = new List<StoreTab>();
			GameObject tabPrefab = AssetManager.LoadAsset<GameObject>(BUNDLE_ID, TAB_PREFAB_NAME);
			GameObject layoutPrefab = AssetManager.LoadAsset<GameObject>(BUNDLE_ID, LAYOUT_PREFAB_NAME);

			// Unknown or disabled contexts get no tab; if the root's own context is skipped,
			// _activeTab stays null and the first built tab is shown instead.
			foreach (string tabName in _rootContext.ContextTabs)
			{
				StoreContextModel tabContext = StoreManager.TryGetContext(tabName);
				if (tabContext == null)
				{
					Debug.LogWarning("CONTEXT NOT FOUND: " + tabName);
					continue;
				}

                if (!StoreManager.IsContextEnabled(tabContext))
                {
                    continue;
                }

				GameObject tab = Instantiate(tabPrefab, TabBar.transform);
				StoreTab tabScript = tab.GetComponent<StoreTab>();
				_tabs.Add(tabScript);

				if (_rootContext.ContextName == tabName)
				{
					_activeTab = tabScript;
				}

				GameObject layout =  Instantiate(layoutPrefab, ProductAnchor.transform);
				StorePanelView layoutScript = layout.GetComponent<StorePanelView>();
				layoutScript.Populate(tabContext);

				tabScript.Populate(tabContext, OnTabActivated, layoutScript);

			}
		}

		public void TrySwitchTabs(MiderelStoreManager.Context context)
		{
            // The enum value's name is used as the context key; if no built tab holds that
            // context, the active tab and the title stay as they are.
            StoreContextModel namedContext = StoreManager.TryGetContext(context.ToString());

			foreach (StoreTab tab in _tabs)
			{
				if (tab.Context == namedContext)
				{
					OnTabActivated(tab.Context);
					break;
				}
			}
		}
			
		protected void OnTabActivated(StoreContextModel context)
		{
			foreach (StoreTab tab in _tabs)
			{
				tab.OnTabChanged(context);
			}

                Title.SetText(context.DisplayedStoreName);
		}

        protected override void InternalShowDialog()
        {
			FunnelAnalyticsManager.FirePurchaseFunnelEvent("00100_store_open",
                "context", _rootContext.ContextName);

            // Falls back to the first built tab when the root's own context got no tab; with no
            // tabs at all, the title is left unchanged.
            if (_activeTab == null && _tabs.Count > 0)
            {
                _activeTab = _tabs[0];
            }

            if (_activeTab != null)
            {
                OnTabActivated(_activeTab.Context);
            }
		}

        protected override void InternalCloseDialog()
        {
            ObjectUtil.DestroyAllChildren(TabBar.transform,false);
            ObjectUtil.DestroyAllChildren(ProductAnchor.transform,false);
        }

        public void _closeClicked()
        {
			GenericAudioPlayer.PlaySFX("SFX_ui_generic_x_to_close");
			// Closes by the literal key "CombinedStoreDialog", so the dialog has to be registered
			// under that key for this button to close it.
			UIDialogManager.CloseDialog("CombinedStoreDialog");
        }
    }
}
