// Stand-in for Unity IAP (UnityEngine.Purchasing): products and their store data.
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	public class ProductDefinition
	{
		public string id { get; private set; }

		public ProductDefinition(string id)
		{
			this.id = id;
		}
	}

	public class ProductMetadata
	{
		public decimal localizedPrice { get; private set; }
		public string localizedPriceString { get; private set; }

		public ProductMetadata(decimal price, string priceString)
		{
			localizedPrice = price;
			localizedPriceString = priceString;
		}
	}

	public class Product
	{
		public ProductDefinition definition { get; private set; }
		public ProductMetadata metadata { get; private set; }
		public bool availableToPurchase { get; private set; }

		internal Product(ProductDefinition definition, ProductMetadata metadata)
		{
			this.definition = definition;
			this.metadata = metadata;
			// Every product is available to buy here, unlike Unity IAP, where the store's answer
			// decides this.
			availableToPurchase = true;
		}
	}

	public class ProductCollection
	{
		Dictionary<string, Product> byId = new Dictionary<string, Product>();

		internal void Add(Product product)
		{
			byId[product.definition.id] = product;
		}

		public Product WithID(string id)
		{
			Product product;
			byId.TryGetValue(id, out product);
			return product;
		}
	}
}
