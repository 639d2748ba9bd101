using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Base class for all product overlays, that get set in the ViewOverlay script component on a given StoreProductView
/// </summary>
public class CustomProductViewOverlay : MonoBehaviour {

    /// <summary>
    /// Call this method with the key values in the productModel.Metadata property are needed to populate this overlay
    /// </summary>
    /// <param name="data"></param>
	public virtual void Initialize(Dictionary<string, object> data)
	{
	}
}

/// <summary>
/// For small product tiles with 1x1 and 1x2
/// </summary>
public class SingleTextProductViewOverlay : CustomProductViewOverlay
{
	/// <summary>
	/// Displayed text comes from the "text" entry of the metadata.
	/// </summary>
	public TMPro.TextMeshProUGUI textField;

    /// <summary>
    /// Sets the text based on the key value "text" in data.Metadata
    /// </summary>
    /// <param name="data"></param>
	public override void Initialize(Dictionary<string, object> data)
	{
		// Text is changed only when the "text" key holds a string; otherwise the existing text
		// stays.
		if (textField != null && data != null && data.ContainsKey("text") && data["text"] is string)
		{
			textField.text = data["text"] as string;
		}
	}
}
