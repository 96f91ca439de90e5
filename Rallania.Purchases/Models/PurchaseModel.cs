/*
 * Holds an immutable record of a completed store purchase. The constructor sets the product and
 * transaction ids, token, purchase time, receipt and signature once, and read-only properties
 * expose them.
 */
using System;

namespace Rallania.Purchases.Models
{
	/// <summary>
	/// A completed purchase as the store reported it.
	/// </summary>
	public class PurchaseModel
	{
		public PurchaseModel(string productId, string transactionId, string token, DateTime purchaseDateTime, string receipt, string signature)
		{
			ProductId = productId;
			TransactionId = transactionId;
			Token = token;
			PurchaseDateTime = purchaseDateTime;
			Receipt = receipt;
			Signature = signature;
		}

		public string ProductId { get; }

		public string TransactionId { get; }

		public string Token { get; }

		public DateTime PurchaseDateTime { get; }

		public string Receipt { get; }

		public string Signature { get; }
	}
}
