using Rallania.Forms.ViewModels;

namespace Rallania.Purchases.Models
{
	/// <summary>
	/// A product offered by the store; Extra is an app-supplied label that may change while the
	/// product is shown, so it notifies.
	/// </summary>
	public class ProductModel : BaseViewModel
	{
		public ProductModel(string productId, string title, string description, string price)
		{
			ProductId = productId;
			Title = title;
			Description = description;
			Price = price;
		}

		public string ProductId { get; }

		public string Description { get; }

		public string Price { get; }

		public const string ExtraPropertyName = "Extra";
		private string extra;
		public string Extra
		{
			get { return extra; }
			set { SetProperty(ref extra, value, ExtraPropertyName); }
		}
	}
}
