// Stand-in for Unity IAP (UnityEngine.Purchasing), a billing service: only the Product that
// Master.PurchaseProduct reads. No store runs here, so nothing is ever paid; a Product is made
// only by a test's own call, as a store would hand one over after payment.
namespace UnityEngine.Purchasing
{
    public class ProductDefinition
    {
        public string id;
    }

    public class ProductMetadata
    {
        public string localizedPriceString, isoCurrencyCode;
    }

    public class Product
    {
        public ProductDefinition definition { get; }
        public ProductMetadata metadata { get; }

        public Product(string id, string localizedPriceString, string isoCurrencyCode)
        {
            definition = new ProductDefinition { id = id };
            metadata = new ProductMetadata { localizedPriceString = localizedPriceString, isoCurrencyCode = isoCurrencyCode };
        }
    }
}
