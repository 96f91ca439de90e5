/*
 * Wraps a plugin billing product as a ProductModel, passing its id, description and localized
 * price to the base and keeping the original plugin object reachable.
 */
using Rallania.Purchases.Models;
using Plugin.InAppBilling.Abstractions;

namespace Rallania.Purchases.Platform.Models
{
	public class IABProductModel : ProductModel
	{
		private InAppBillingProduct product;

		public IABProductModel(InAppBillingProduct product)
			: base(product.ProductId, product.Description, null, product.LocalizedPrice)
		{
			Product = product;
		}

		public InAppBillingProduct Product
		{
			get { return product; }
			protected set { product = value; }
		}
	}
}
