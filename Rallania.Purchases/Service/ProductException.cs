using System;

namespace Rallania.Purchases.Service
{
	/// <summary>
	/// A store failure; the app turns Reason into its message, or shows Message for the Message
	/// reason.
	/// </summary>
	public class ProductException : Exception
	{
		public enum ProductExceptionReason
		{
			kProductsServiceBillingUnavailable,
			kProductsServiceUnspecifiedError,
			kProductsServiceOperationCanceled,
			Message,
			AlreadyOwned
		}

		public ProductException(ProductExceptionReason reason)
		{
			Reason = reason;
		}

		public ProductException(ProductExceptionReason reason, string message, Exception inner)
			: base(message, inner)
		{
			Reason = reason;
		}

		public ProductExceptionReason Reason { get; }
	}
}
