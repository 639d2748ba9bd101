/*
 * Runs a debug overlay. Initialize attaches each DebugMenuTab, builds one button per tab and hooks
 * DebugButton to ToggleDebugMenu, which shows or hides the container together with the selected
 * tab. Tab buttons call ShowTab, which shows the chosen tab, hides the rest and tints the active
 * button grey. Update rewrites VersionInfo each frame with the commit hash, code version and
 * player id, using empty or zero values when a manager or its data is missing.
 */
using UnityEngine;
using UnityEngine.UI;
using Mitosis;
using Quavinix;

public class DebugMenu : MonoBehaviour
{
	public DebugMenuTab[] MenuTabs;
	public Button[] TabButtons;
	public GameObject TabContainer;
	public GameObject TabButtonPrefab;
	public Button DebugButton;
	public TMPro.TextMeshProUGUI VersionInfo;

	private bool _showing = false;
	/// <summary>
	/// Index of the tab that ToggleDebugMenu shows. It starts at 0, so Initialize must have run
	/// with at least one tab before the first toggle.
	/// </summary>
	private int _selectedTabIndex = 0;

	/// <summary>
	/// Gives each tab its index, the menu toggle and its Init, builds one tab button for it from
	/// TabButtonPrefab under TabContainer (TabButtons share the tabs' indices), and wires DebugButton
	/// to open and close the menu. Buttons from an earlier call are replaced.
	/// </summary>
	public void Initialize()
	{
		if(TabButtons != null)
		{
			foreach(Button oldButton in TabButtons)
			{
				Destroy(oldButton.gameObject);
			}
		}
		TabButtons = new Button[MenuTabs.Length];

		for(int i = 0; i < MenuTabs.Length; i++)
		{
			DebugMenuTab tab = MenuTabs[i];
			tab.TabIndex = i;
			tab.ToggleDebugMenu = ToggleDebugMenu;
			tab.Init();
			tab.HideTab();

			Button tabButton = Instantiate(TabButtonPrefab, TabContainer.transform).GetComponent<Button>();
			tabButton.name = tab.Name;
			tabButton.GetComponentInChildren<Text>(true).text = tab.Name;
			// tab is declared inside the loop, so each listener captures its own tab rather than
			// the last one.
			tabButton.onClick.AddListener(() => ShowTab(tab));
			TabButtons[i] = tabButton;
		}

		// Removing first keeps repeated Initialize calls from adding the toggle twice, which would
		// flip the menu open and shut on a single click.
		DebugButton.onClick.RemoveListener(ToggleDebugMenu);
		DebugButton.onClick.AddListener(ToggleDebugMenu);
		TabContainer.SetActive(false);
		_showing = false;
	}
	private void Update()
	{
		if(VersionInfo != null)
		{

			int major = 0;
			int minor = 0;
			int build = 0;
			if(BaseManager<DataManager>.Instance != null)
			{
				major = DataManager.CodeMajorVersion;
				minor = DataManager.CodeMinorVersion;
				build = DataManager.CodeBuildNumber;
			}
			string versionInfo = string.Format("{0}.{1}.{2}", major, minor, build);

			string gitHash = string.Empty;
			string playerID = string.Empty;

			if(GlobalGameDataManager.GlobalCommonData != null)
			{
				if(!string.IsNullOrEmpty(GlobalGameDataManager.GlobalCommonData.BuildGitCommitHash))
				{
					// Example: a 40-character hash keeps its first 16 characters; a shorter hash
					// is kept whole.
					gitHash = GlobalGameDataManager.GlobalCommonData.BuildGitCommitHash.Substring(0, Mathf.Min(16, GlobalGameDataManager.GlobalCommonData.BuildGitCommitHash.Length));
				}
			}

			if(BaseManager<PlayerDataManager>.Instance != null)
			{
				var playerModel = BaseManager<PlayerDataManager>.Instance.GetBasePlayerModel();
				if(playerModel != null)
				{
					playerID = playerModel.PlayerID;
				}
			}

			VersionInfo.text = string.Format("{0}\nVersion: {1}\nUser: {2}\n",
				gitHash,
				versionInfo,
				playerID);
		}
	}
	public void ToggleDebugMenu()
	{
		if(_showing)
		{
			MenuTabs[_selectedTabIndex].HideTab();
			TabContainer.SetActive(false);
			DebugButton.image.color = Color.clear;
		}
		else
		{
			MenuTabs[_selectedTabIndex].ShowTab();
			TabButtons[_selectedTabIndex].image.color = Color.grey;
			TabContainer.SetActive(true);
			DebugButton.image.color = Color.white;
		}
		_showing = !_showing;
	}

	private void ShowTab(DebugMenuTab tab)
	{
		// Clicking the already selected tab does nothing. Otherwise every tab is visited, so only
		// the new one is visible and has the grey button.
		if(_selectedTabIndex != tab.TabIndex)
		{
			_selectedTabIndex = tab.TabIndex;
			
			for(int i = 0; i < MenuTabs.Length; i++)
			{
				if(i == _selectedTabIndex)
				{
					MenuTabs[i].ShowTab();
					TabButtons[i].image.color = Color.grey;
				}
				else
				{
					MenuTabs[i].HideTab();
					TabButtons[i].image.color = Color.white;
				}
			}
		}
	}
};
