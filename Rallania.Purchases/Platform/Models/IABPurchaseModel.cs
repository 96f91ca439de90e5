/*
 * Adapts a plugin billing purchase to PurchaseModel, copying its product id, id, token and UTC
 * transaction date into the base.
 */
using Rallania.Purchases.Models;
using Plugin.InAppBilling.Abstractions;

namespace Rallania.Purchases.Platform.Models
{
	public class IABPurchaseModel : PurchaseModel
	{
		private InAppBillingPurchase purchase;

		public IABPurchaseModel(InAppBillingPurchase purchase, string receipt, string signature)
			: base(purchase.ProductId, purchase.Id, purchase.PurchaseToken, purchase.TransactionDateUtc, receipt, signature)
		{
			Purchase = purchase;
		}

		/// <summary>
		/// ProductsService uses this form, so receipt and signature stay null.
		/// </summary>
		public IABPurchaseModel(InAppBillingPurchase purchase)
			: this(purchase, null, null)

		{ }

		public InAppBillingPurchase Purchase
		{
			get { return purchase; }
			protected set { purchase = value; }
		}
	}
}
