using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Rallania.Forms.ViewModels;
using Rallania.Purchases.Models;
using Rallania.Purchases.Service;

namespace Rallania.Purchases.ViewModels
{
	/// <summary>
	/// Lists and buys the store's products through the service the app supplies. The methods do
	/// their work directly; the app runs them inside its own load.
	/// </summary>
	public abstract class ProductsViewModel : LoadableViewModel
	{
		public abstract IProductsService ProductsService { get; }

		public ObservableCollection<ProductModel> AvailableProducts
		{
			get { return ProductsService.AvailableProducts; }
		}

		public async Task LoadAvailableProductsAsync(IList<string> productIds)
		{
			await ProductsService.LoadAvailableProductsAsync(productIds);
		}

		/// <summary>
		/// Buys the product, hands the purchase to RegisterPurchaseAsync and consumes it only once
		/// that step has returned, so a purchase the app failed to register stays owned.
		/// </summary>
		public async Task PurchaseProductAsync(ProductModel product)
		{
			var purchase = await ProductsService.BuyProductAsync(product, null);
			await RegisterPurchaseAsync(purchase);
			await ProductsService.ConsumePurchaseAsync(purchase);
		}

		/// <summary>
		/// The app's step for a paid purchase, such as crediting it with its backend.
		/// </summary>
		protected virtual Task RegisterPurchaseAsync(PurchaseModel purchase)
		{
			return Task.CompletedTask;
		}
	}
}
