/*
 * Each frame, copies the sale-inclusive cost string of the StoreManager product keyed by productId
 * into costTextLabel, skipping frames where the label or the product is missing.
 */
using UnityEngine;
using TMPro;
using Mitosis;

public class ProductCostDisplay : MonoBehaviour
{
    public string productId;
    public TextMeshProUGUI costTextLabel;

    void Update()
    {
        if(this.costTextLabel != null && StoreManager.Products.ContainsKey(this.productId))
        {
            var productModel = StoreManager.Products[this.productId];
            this.costTextLabel.text = productModel.GetFinalCostStringIncludingSale();
        }
    }
}
