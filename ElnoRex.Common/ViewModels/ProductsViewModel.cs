/*
 * Lists four fixed vote bundles and labels each with a localized bonus-votes text from the app's
 * service. Loading runs inside the base LoadAsync wrapper in order: fetch the products, refresh
 * the user, then fetch the bonus-vote table. A purchase runs the base purchase flow and then
 * reloads the list.
 */
using Rallania.Purchases.ViewModels;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rallania.Purchases.Service;
using ElnoRex.Common.Resx;
using Xamarin.Forms;
using ElnoRex.Common.Service;

namespace ElnoRex.Common.ViewModels
{
	public class ProductsViewModel : Rallania.Purchases.ViewModels.ProductsViewModel
	{
		public ProductsViewModel ()
		{
			this.Title = AppResources.ProductsPageTitle;
		}

		public override IProductsService ProductsService
		{
			// Resolved through DependencyService on every read rather than cached.
			get { return DependencyService.Get<IProductsService>(); }
		}

		public async Task LoadAvailableProductsAsync()
		{
			await LoadAsync (async (context, more, refresh) => {
				await LoadAvailableProductsAsync(new List<string> {
					"com.garronia.elnorex.votes.1",
					"com.garronia.elnorex.votes.5",
					"com.garronia.elnorex.votes.10",
					"com.garronia.elnorex.votes.25"
				});
				
				var service = ((App)App.Current).Service;

				await service.RefreshUserAsync();

				var bonusVotes = await service.LoadProductBonusVotesAsync();

				foreach (var product in AvailableProducts) {
					object votes;
					if (bonusVotes.TryGetValue(product.ProductId, out votes)) {
						product.Extra = string.Format(AppResources.ProductBonusVotes, votes);
					}
					else {
						// Cleared explicitly so a label left from an earlier load does not stay on
						// a product that lost its bonus.
						product.Extra = null;
					}
				}
			});
		}

		/// <summary>
		/// Declared with 'new', so calls through a base-typed reference skip the reload below.
		/// </summary>
		public new async Task PurchaseProductAsync(Rallania.Purchases.Models.ProductModel productModel)
		{
			await LoadAsync ( async (context, more, refresh) => {
				await base.PurchaseProductAsync (productModel);
				await LoadAvailableProductsAsync();
			}, productModel);
		}

		protected override Task RegisterPurchaseAsync(Rallania.Purchases.Models.PurchaseModel purchase)
		{
			// The backend credits the coins before the base class consumes the purchase.
			return ((App)App.Current).Service.RegisterPurchaseAsync(purchase);
		}
	}
}
