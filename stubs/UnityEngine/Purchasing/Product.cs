// Stand-in for Unity IAP's Product, ProductDefinition, ProductCollection and PurchaseEventArgs: a product has a
// receipt only when a test has granted it through StandIn.GrantForTest.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
    public class ProductDefinition
    {
        public ProductDefinition(string id, ProductType type)
        {
            this.id = id;
            this.type = type;
        }

        public string id { get; }

        public ProductType type { get; }
    }

    public class Product
    {
        internal Product(ProductDefinition definition)
        {
            this.definition = definition;
        }

        public ProductDefinition definition { get; }

        public bool hasReceipt => StandIn.IsGranted(definition.id);

        public string receipt => hasReceipt ? "{\"Store\":\"StandIn\",\"TransactionID\":\"standin-" + definition.id + "\"}" : null;
    }

    public class ProductCollection
    {
        private readonly List<Product> _products;

        internal ProductCollection(IEnumerable<Product> products)
        {
            _products = products.ToList();
        }

        public Product[] all => _products.ToArray();

        public Product WithID(string id)
        {
            return _products.FirstOrDefault(p => p.definition.id == id);
        }
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product purchasedProduct)
        {
            this.purchasedProduct = purchasedProduct;
        }

        public Product purchasedProduct { get; }
    }
}
