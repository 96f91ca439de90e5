/*
 * Tests the purchase path from a products view model through ProductsService into
 * CrossInAppBilling, whose state is reset before each test. A subclass of the view model supplies
 * the service and routes purchase registration to a per-test callback. This lets a test record,
 * inspect or fail the registration step. The tests cover price ordering and the cancelling of an
 * unpaid purchase. They also cover the billing-unavailable reason on each service call. Finally,
 * they check that a paid purchase is registered and then consumed, or stays owned if registration
 * throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.InAppBilling;
using Rallania.Purchases.Models;
using Rallania.Purchases.Platform.Service;
using Rallania.Purchases.Service;
using Rallania.Purchases.ViewModels;
using Xunit;

namespace ElnoRex.Tests.Purchases
{
    /// <summary>
    /// The store stand-in is one per process, so every test that buys through it belongs in this
    /// collection.
    /// </summary>
    [Collection("Store")]
    public class ProductsTests
    {
        /// <summary>
        /// Listed cheapest first. ProductsComeSortedByPrice compares the loaded order against this
        /// exact order.
        /// </summary>
        private static readonly string[] ProductIds =
        {
            "com.garronia.elnorex.votes.1", "com.garronia.elnorex.votes.5",
            "com.garronia.elnorex.votes.10", "com.garronia.elnorex.votes.25"
        };

        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own service and view
        /// model.
        /// </summary>
        private readonly ProductsService service = new ProductsService();
        private readonly TestProductsViewModel viewModel;

        public ProductsTests()
        {
            // Called before each test because SetBillingAvailable and PayNextPurchase change
            // billing state shared by the whole process.
            CrossInAppBilling.Reset();
            viewModel = new TestProductsViewModel(service);
        }

        private class TestProductsViewModel : ProductsViewModel
        {
            private readonly IProductsService productsService;

            public TestProductsViewModel(IProductsService productsService)
            {
                this.productsService = productsService;
            }

            public override IProductsService ProductsService
            {
                get { return productsService; }
            }

            public Func<PurchaseModel, Task> OnRegister { get; set; }

            /// <summary>
            /// Invoking OnRegister throws NullReferenceException if a test reaches registration
            /// without setting it.
            /// </summary>
            protected override Task RegisterPurchaseAsync(PurchaseModel purchase)
            {
                return OnRegister(purchase);
            }
        }

        /// <summary>
        /// Loads all four ids and returns the one asked for. Single throws if that id is missing or
        /// appears more than once.
        /// </summary>
        private async Task<ProductModel> LoadProductAsync(string productId)
        {
            await viewModel.LoadAvailableProductsAsync(ProductIds);
            return viewModel.AvailableProducts.Single(product => product.ProductId == productId);
        }

        [Fact]
        public async Task ProductsComeSortedByPrice()
        {
            // The ids are requested in reverse, so getting them back in listed order shows the
            // result was sorted and not returned as asked.
            await viewModel.LoadAvailableProductsAsync(ProductIds.Reverse().ToList());

            Assert.Equal(ProductIds, viewModel.AvailableProducts.Select(product => product.ProductId));
            Assert.Equal("€0.99", viewModel.AvailableProducts[0].Price);
            Assert.False(string.IsNullOrEmpty(viewModel.AvailableProducts[0].Title));
        }

        [Fact]
        public async Task UnpaidPurchaseIsCancelledAndNeverRegistered()
        {
            var product = await LoadProductAsync(ProductIds[1]);
            // If registration were reached, this exception would fail the test in place of the
            // expected ProductException.
            viewModel.OnRegister = purchase => throw new InvalidOperationException("registered an unpaid purchase");

            var e = await Assert.ThrowsAsync<ProductException>(() => viewModel.PurchaseProductAsync(product));

            Assert.Equal(ProductException.ProductExceptionReason.kProductsServiceOperationCanceled, e.Reason);
            // After the cancel, nothing is left owned.
            Assert.Empty(await service.LoadPurchasedProductsAsync());
        }

        [Theory]
        [InlineData("available")]
        [InlineData("purchased")]
        [InlineData("buy")]
        public async Task BillingUnavailableMapsToItsReason(string path)
        {
            var product = await LoadProductAsync(ProductIds[0]);
            // Billing is switched off only after loading, so the product is already in hand for
            // the buy path.
            CrossInAppBilling.SetBillingAvailable(false);

            // Each case calls the service directly, without the view model, and the test expects
            // the same reason from all three calls.
            var e = await Assert.ThrowsAsync<ProductException>(() =>
                path == "available" ? service.LoadAvailableProductsAsync(ProductIds) :
                path == "purchased" ? service.LoadPurchasedProductsAsync() :
                service.BuyProductAsync(product, null));

            Assert.Equal(ProductException.ProductExceptionReason.kProductsServiceBillingUnavailable, e.Reason);
        }

        [Fact]
        public async Task PaidPurchaseIsRegisteredWithItsTokenThenConsumed()
        {
            var product = await LoadProductAsync(ProductIds[2]);
            var registered = new List<PurchaseModel>();
            // Set inside the callback to capture what the store reports as owned while
            // registration runs.
            IList<PurchaseModel> ownedWhileRegistering = null;
            viewModel.OnRegister = async purchase =>
            {
                registered.Add(purchase);
                ownedWhileRegistering = await service.LoadPurchasedProductsAsync();
            };
            // Without this, the purchase goes unpaid and is cancelled, as in
            // UnpaidPurchaseIsCancelledAndNeverRegistered.
            CrossInAppBilling.PayNextPurchase();

            await viewModel.PurchaseProductAsync(product);

            var paid = Assert.Single(registered);
            Assert.Equal(product.ProductId, paid.ProductId);
            Assert.False(string.IsNullOrEmpty(paid.Token));
            // The purchase is still owned during registration and carries the same token, so
            // registration comes first. The empty list afterwards shows it was consumed.
            Assert.Equal(paid.Token, Assert.Single(ownedWhileRegistering).Token);
            Assert.Empty(await service.LoadPurchasedProductsAsync());
        }

        [Fact]
        public async Task PurchaseTheAppFailedToRegisterStaysOwned()
        {
            var product = await LoadProductAsync(ProductIds[3]);
            viewModel.OnRegister = purchase => throw new InvalidOperationException("backend down");
            CrossInAppBilling.PayNextPurchase();

            // The registration exception reaches the caller as it is and is not wrapped in a
            // ProductException.
            await Assert.ThrowsAsync<InvalidOperationException>(() => viewModel.PurchaseProductAsync(product));

            // Exactly one owned purchase of this product remains, so a failed registration leaves
            // it unconsumed.
            var owned = Assert.Single(await service.LoadPurchasedProductsAsync());
            Assert.Equal(product.ProductId, owned.ProductId);
        }
    }
}
