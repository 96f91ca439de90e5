/*
 * The store operations a view model relies on: load products for a list of SKUs, expose them as an
 * observable collection, list owned purchases, buy a product with a payload, and consume a
 * purchase.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Rallania.Purchases.Models;

namespace Rallania.Purchases.Service
{
	public interface IProductsService
	{
		string PublicKey { get; set; }

		ObservableCollection<ProductModel> AvailableProducts { get; }

		Task LoadAvailableProductsAsync(IList<string> skuList);

		Task<IList<PurchaseModel>> LoadPurchasedProductsAsync();

		Task<PurchaseModel> BuyProductAsync(ProductModel product, string payload);

		Task ConsumePurchaseAsync(PurchaseModel purchase);
	}
}
