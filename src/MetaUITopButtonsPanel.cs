/*
 * Exposes one inspector-assigned vertical layout group for other components to reach.
 */
using UnityEngine;
using UnityEngine.UI;

public class MetaUITopButtonsPanel : MonoBehaviour
{
    public VerticalLayoutGroup rightVerticalLayoutGroup;
}
