/*
 * These tests cover the in-app store: listing products with their bonus votes and prices, refusing
 * a purchase that is not paid, crediting a paid one, and showing the translated reasons for store
 * failures. The billing plugin used here is controlled by the test: PayNextPurchase lets the next
 * purchase succeed, and SetBillingAvailable turns billing off.
 */
using System;
using System.Threading.Tasks;
using ElnoRex.Common.Resx;
using ElnoRex.Tests.Droid;
using Plugin.InAppBilling;
using Plugin.InAppBilling.Abstractions;
using Xunit;

namespace ElnoRex.Tests.Jobs
{
	[Collection(RunningApp.Collection)]
	public class ProductJobTests : StoreTests
	{
		/// <summary>
		/// Looks up the translated text for an Android store failure reason by its prefixed
		/// resource key.
		/// </summary>
		static string Reason(string reason) => AppResources.ResourceManager.GetString("ProductExceptionReason:android:" + reason, AppResources.Culture);

		[Fact]
		public async Task Lists_the_products_refuses_unpaid_and_credits_a_paid_purchase()
		{
			using (var app = new RunningApp())
			{
				var phone = app.Phone;
				VoteSteps.OpenPerformance(app, "LANTERN", "Lantern Quartet");
				phone.WaitFor("[" + AppResources.BuyButtonText + "]");
				phone.Tap(AppResources.BuyButtonText);
				// Waits for the last product's bonus text with no "(busy)" marker, so the whole
				// list has loaded before it is compared.
				var screen = phone.WaitFor(s => s.Contains(string.Format(AppResources.ProductBonusVotes, 10)) && !s.Contains("(busy)"), null, "the products");
				Assert.Contains("- A single vote | " + string.Format(AppResources.ProductBonusVotes, 0) + " | [€0.99]\n"
					+ "- A pack of 5 votes | " + string.Format(AppResources.ProductBonusVotes, 1) + " | [€3.99]\n"
					+ "- A pack of 10 votes | " + string.Format(AppResources.ProductBonusVotes, 3) + " | [€6.99]\n"
					+ "- A pack of 25 votes | ", screen);

				// No payment is set up for this purchase, so the store reports it as cancelled.
				phone.Tap("A single vote");
				phone.WaitFor(Reason("kProductsServiceOperationCanceled"));
				phone.Answer(AppResources.OK);

				// Only the next purchase is paid, so this applies to the pack of 5 tapped just
				// after.
				CrossInAppBilling.PayNextPurchase();
				phone.Tap("A pack of 5 votes");
				Assert.Contains("A pack of 5 votes", phone.WaitFor("-- " + AppResources.AlertProductPurchasedTitle + " --"));
				phone.Answer(AppResources.OK);
				// The pack of 5 with its 1 bonus vote adds 6 coins to the event's 5, which makes
				// 11.
				phone.WaitFor(string.Format(AppResources.BalanceSummaryWithEventLabelTextFormat, 11, 5) + " " + string.Format(AppResources.BalanceSummaryRemainingVotesLabelTextFormat, 20));
				// No purchases are left with the store, so the paid pack was consumed after it was
				// credited.
				Assert.Empty(await CrossInAppBilling.Current.GetPurchasesAsync(ItemType.InAppPurchase));
			}
		}

		[Theory]
		[InlineData("kProductsServiceBillingUnavailable")]
		[InlineData("kProductsServiceUnspecifiedError")]
		public async Task Store_failures_show_their_translated_reason(string reason)
		{
			using (var app = new RunningApp())
			{
				Steps.SignUp(app, Steps.NewEmail());
				Steps.Open(app, AppResources.BalanceMenuItemLabel);
				app.Phone.WaitFor("[" + AppResources.BuyButtonText + "]");
				// Turning billing off makes the Buy button fail with the billing-unavailable
				// reason.
				if (reason == "kProductsServiceBillingUnavailable")
				{
					CrossInAppBilling.SetBillingAvailable(false);
					app.Phone.Tap(AppResources.BuyButtonText);
				}
				else
				{
					// A paid purchase the app never consumed is still owned: the store refuses it again.
					CrossInAppBilling.PayNextPurchase();
					await CrossInAppBilling.Current.PurchaseAsync("com.garronia.elnorex.votes.1", ItemType.InAppPurchase, null);
					app.Phone.Tap(AppResources.BuyButtonText);
					app.Phone.WaitFor(s => s.Contains("A single vote") && !s.Contains("(busy)"), null, "the products");
					app.Phone.Tap("A single vote");
				}
				Assert.Contains("-- " + AppResources.AlertErrorTitle + " --", app.Phone.WaitFor(Reason(reason)));
			}
		}
	}
}
