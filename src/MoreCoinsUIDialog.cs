/*
 * Coin store dialog that builds two groups of three coin package views with generated amounts,
 * prices and IDs each time it is shown. The close button's listener is added on show; pressing it
 * removes the listener and destroys the built objects.
 */
using System.Collections.Generic;
using Mitosis;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using TMPro;

public class MoreCoinsUIDialog : OverlayUIDialog
{
    public GameObject GroupPrefab;
    public GameObject PackagePrefab;
    public VerticalLayoutGroup VerticalGroup;
	public Button _closeButton;
    public TextMeshProUGUI _title;


    List<GameObject> _groups = new List<GameObject>();
    List<GameObject> _packages = new List<GameObject>();
    int groupSize = 3;

    public override void Construct()
    {

    }

    protected override void InternalShowDialog()
    {
        if (_closeButton)
        {
            _closeButton.onClick.AddListener(OnClosePressed);
        }

        if (_title)
        {
            _title.SetText("BUY COINS!");
        }

        // With groupSize 3, group takes the values 0 and 3, so each package's index (group+pkg)
        // runs from 0 to 5. Index 2 gets 300 coins, $2.99 and the ID "Package_02"; group 3 with
        // pkg 1 gets 500 coins, $4.99 and "Package_31".
        for (int group = 0; group < 6; group += groupSize)
        {
            GameObject groupObject = Instantiate(GroupPrefab, VerticalGroup.gameObject.transform);
            _groups.Add(groupObject);

            for (int pkg = 0; pkg < groupSize; ++pkg) {
                GameObject packageObject = Instantiate(PackagePrefab, groupObject.transform);
                _packages.Add(packageObject);

                CoinPackageView view = packageObject.GetComponent<CoinPackageView>();

                if (view)
                {
                    view.Setup(((group+pkg) * 100) + 100, (group+pkg) + 0.99f, "Package_" + group + pkg);
                }
            }
        }
    }

    public void OnClosePressed()
    {
        GenericAudioPlayer.PlaySFX("SFX_ui_generic_x_to_close");

        if (_closeButton)
        {
            _closeButton.onClick.RemoveListener(OnClosePressed);

        }
        foreach (GameObject go in _groups)
        {
            GameObject.DestroyObject(go);
        }

        foreach (GameObject go in _packages)
        {
            GameObject.DestroyObject(go);
        }

        // Closes under the key "CoinStoreDialog".
        UIDialogManager.CloseDialog("CoinStoreDialog");
    }
}
