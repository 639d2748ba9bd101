using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mitosis
{
    /// <summary>
    /// Lays out products on a 3-column by 2-row grid, filling rows left to right in the order the
    /// context lists them.
    /// </summary>
    public class StorePanelView : MonoBehaviour
    {
        private const string BUNDLE_ID = "commondialogs";

        public GameObject FullLayout; //parent object of the 3 columns we use to lay out products
        public GameObject Column1;
        public GameObject Column2;
        public GameObject Column3;

        private const int NUM_ROWS = 2;
        private const int NUM_COLS = 3;

        public StoreContextModel Context { get; private set; }
        public StoreProductLayoutModel[] Layouts { get { return Context.Products; } }
        public List<StoreProductView> Views { get; private set; }

        public void Populate(StoreContextModel context)
        {
            Context = context;
            Views = new List<StoreProductView>();

            //add product views
            int[] colsUsed = new int[NUM_ROWS]; //how many columns are used on each row
            foreach (StoreProductLayoutModel layout in Layouts)
            {
                AddProductView(layout, colsUsed);
            }
        }


        /// <summary>
        /// Adds a product view to this panel view
        /// </summary>
        /// <param name="layout">The layout (size+placement) of the view</param>
        /// <param name="currentCols">the columns used on this row, LEFT TO RIGHT</param>
        private void AddProductView(StoreProductLayoutModel layout, int[] currentCols)
        {

            //get the right product
            StoreProductModel product = StoreManager.Products[layout.ProductId];
            if (product == null)
            {
                Log.Warning(Log.STORE_MANAGER_CHANNEL, "ProductId not found: " + layout.ProductId);
                return;
            }

            //determine which prefab to load
            string productPrefabName = string.Empty;
            // "cash" products use the "coin_" prefabs and "coins" products use "product_"; the
            // prefab name then gets a size suffix, e.g. "coin_2x2".
            switch (product.Currency.ToLower())
            {
                case "cash":
                    productPrefabName = "coin_";
                    break;
                case "coins":
                    productPrefabName = "product_";
                    break;
                default:
                    Log.Warning(Log.STORE_MANAGER_CHANNEL, "Unsupported currency: " + product.Currency);
                    return;
            }

            //find which row to place this element in
            int row = 0;
            int col = 0;
            // Picks the first row with a free column; if both rows are full, the loop leaves row
            // at 2, so the bounds check below rejects the product.
            for (row = 0; row < NUM_ROWS; row++)
            {
                col = currentCols[row];
                if (col < NUM_COLS)
                {
                    break;
                }
            }

            //adjust size as needed
            int width = 0;
            int height = 0;
            switch (layout.Size)
            {
                case StoreProductLayoutModel.PanelSize._1x1:
                    productPrefabName += "1x1";
                    width = 1;
                    height = 1;
                    break;
                case StoreProductLayoutModel.PanelSize._1x2:
                    productPrefabName += "1x2";
                    width = 1;
                    height = 2;
                    break;
                case StoreProductLayoutModel.PanelSize._2x2:
                    productPrefabName += "2x2";
                    width = 2;
                    height = 2;
                    break;
                case StoreProductLayoutModel.PanelSize.FullPage:
                    productPrefabName += "3x2";
                    width = 3;
                    height = 2;
                    break;
                default:
                    Log.Warning(Log.STORE_MANAGER_CHANNEL, "Invalid layout: " + layout.Size);
                    return;
            }

            GameObject productPrefab = AssetManager.LoadAsset<GameObject>(BUNDLE_ID, productPrefabName);
            if (productPrefab == null)
            {
                Log.Warning(Log.STORE_MANAGER_CHANNEL, "Missing prefab: " + productPrefabName);
                return;
            }

            //sanity check
            if (col + width > NUM_COLS || row + height > NUM_ROWS)
            {
                Log.Warning(Log.STORE_MANAGER_CHANNEL, "Bad Layout. Illegal number of slots.");
                return;
            }

            //which column to add it to?
            GameObject column = null;
            switch (col)
            {
                case 0:
                    column = Column1;
                    break;
                case 1:
                    column = Column2;
                    break;
                case 2:
                    column = Column3;
                    break;
                default:
                    break;
            }


            // The item is parented to the column of its left cell only; wider items rely on the
            // prefab to span the following columns.
            GameObject newProduct = Instantiate(productPrefab, column.transform);
            newProduct.name = product.ProductId + "(" + layout.Size + ")";
            StoreProductView newView = newProduct.GetComponent<StoreProductView>();
            newView.Populate(layout, this.Context);
            Views.Add(newView);

            //consume slots based on size
            for (int r = row; r < row + height; r++)
            {
                //OK to write to the column count now that loop is done... there's a lot of room for tighter
                //optimization here if it's ever needed, but for <20 products, no reason to bother.

                currentCols[r] = Math.Max(currentCols[r], col + width);

            }
        }

    }
}
