// Stand-in for Unity IAP's products: ProductType, ProductDefinition, PayoutDefinition, ProductMetadata,
// Product and ProductCollection, as the store stand-in makes them from the products it is given.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable }
    public enum PayoutType { Unspecified }

    public class PayoutDefinition
    {
        public string data { get; set; }
        public double quantity { get; set; }
        public string subtype { get; set; }
        public PayoutType type { get; set; }
        public string typeString { get { return type.ToString(); } }
    }

    public class ProductDefinition
    {
        public ProductDefinition(string id, ProductType type)
        {
            this.id = id;
            storeSpecificId = id;
            this.type = type;
        }

        public string id { get; }
        public string storeSpecificId { get; }
        public ProductType type { get; }
        public bool enabled { get { return true; } }
        public IEnumerable<PayoutDefinition> payouts { get; } = new List<PayoutDefinition>();
        public PayoutDefinition payout { get { return payouts.FirstOrDefault(); } }
    }

    // The stand-in has no store listing, so the metadata stays empty.
    public class ProductMetadata
    {
        public string isoCurrencyCode { get; }
        public string localizedDescription { get; }
        public decimal localizedPrice { get; }
        public string localizedPriceString { get; }
        public string localizedTitle { get; }
    }

    public class Product
    {
        internal Product(ProductDefinition definition) { this.definition = definition; }

        public ProductDefinition definition { get; }
        public ProductMetadata metadata { get; } = new ProductMetadata();
        public bool availableToPurchase { get { return true; } }
        public string receipt { get; internal set; }
        public string transactionID { get; internal set; }
        public bool hasReceipt { get { return receipt != null; } }
    }

    public class ProductCollection
    {
        readonly List<Product> _all;

        internal ProductCollection(IEnumerable<ProductDefinition> definitions) { _all = definitions.Select(d => new Product(d)).ToList(); }

        public Product WithID(string id) { return _all.FirstOrDefault(p => p.definition.id == id); }
    }
}
