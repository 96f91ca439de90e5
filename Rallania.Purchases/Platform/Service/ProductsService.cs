/*
 * Implements IProductsService on top of the CrossInAppBilling plugin singleton, using only the
 * in-app purchase item type. Each public method opens its own connection, makes one billing call
 * and disconnects in a finally block, so no connection is shared between calls and callers need no
 * setup step or call order. Plugin purchase errors are turned into ProductException reasons, with
 * BillingUnavailable always given its own reason. Loaded products go into a single observable
 * collection, while purchases are returned to the caller as models.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Rallania.Purchases.Models;
using Rallania.Purchases.Platform.Models;
using Rallania.Purchases.Service;
using Plugin.InAppBilling;
using Plugin.InAppBilling.Abstractions;

namespace Rallania.Purchases.Platform.Service
{
    public class ProductsService : IProductsService
    {
        public ProductsService()
        {
            // The collection is created once here. Later loads clear and refill this same instance
            // rather than replacing it, so anything observing its change events keeps seeing
            // updates.
            AvailableProducts = new ObservableCollection<ProductModel>();
        }

        public string PublicKey { get; set; }

		private ObservableCollection<ProductModel> availableProducts;
		public ObservableCollection<ProductModel> AvailableProducts
		{
			get { return availableProducts; }
			protected set { availableProducts = value; }
		}

        public async Task LoadAvailableProductsAsync(IList<string> skuList)
        {
            // Clearing happens before connecting, so a failed connection or a thrown error leaves
            // the collection empty rather than holding the previous list.
            AvailableProducts.Clear();

            try
            {
                var connected = await CrossInAppBilling.Current.ConnectAsync();
                if (connected)
                {
                    // A null skuList fails here before any query, and the finally block still
                    // disconnects. SKUs the store does not return are simply absent from the
                    // result.
                    var availableProducts = await CrossInAppBilling.Current.GetProductInfoAsync(ItemType.InAppPurchase, skuList.ToArray());
                    // Products are ordered by ascending micro-unit price, e.g. items at 4990000
                    // and 990000 micros (4.99 and 0.99) are added as 0.99 first, then 4.99.
                    var products = availableProducts.OrderBy(item => item.MicrosPrice);

                    foreach (var product in products)
                    {
                        var model = new IABProductModel(product);
                        AvailableProducts.Add(model);
                    }
                }
            }
            catch (InAppBillingPurchaseException purchaseEx)
            {
                // Only BillingUnavailable is translated here. Every other plugin error is rethrown
                // unchanged with its original stack trace.
                switch (purchaseEx.PurchaseError)
                {
                    case PurchaseError.BillingUnavailable:
                        throw new ProductException(ProductException.ProductExceptionReason.kProductsServiceBillingUnavailable, purchaseEx.Message, purchaseEx);
                    default:
                        throw;
                }
            }
            catch (Exception ex)
            {
                throw;
            }
            finally
            {
                // Runs even when ConnectAsync returned false or threw.
                await CrossInAppBilling.Current.DisconnectAsync();
            }

        }

        public async Task<IList<PurchaseModel>> LoadPurchasedProductsAsync()
        {
            // Returned empty when the connection cannot be made.
            var purchases = new List<PurchaseModel>();

            try
            {
                var connected = await CrossInAppBilling.Current.ConnectAsync();
                if (connected)
                {
                    var receipt = await CrossInAppBilling.Current.GetPurchasesAsync(ItemType.InAppPurchase);

                    foreach (var purchase in receipt)
                    {
                        // No receipt or signature is available from this call, so both stay null.
                        var model = new IABPurchaseModel(purchase);
                        purchases.Add(model);
                    }
                }
            }
            catch (InAppBillingPurchaseException purchaseEx)
            {
                // Unlike product loading, every plugin purchase error becomes a ProductException,
                // with BillingUnavailable kept distinct from all the others.
                switch (purchaseEx.PurchaseError)
                {
                    case PurchaseError.BillingUnavailable:
                        throw new ProductException(ProductException.ProductExceptionReason.kProductsServiceBillingUnavailable, purchaseEx.Message, purchaseEx);
                    default:
                        throw new ProductException(ProductException.ProductExceptionReason.kProductsServiceUnspecifiedError, purchaseEx.Message, purchaseEx);
                }
            }
            catch (Exception ex)
            {

            }
            finally
            {
                await CrossInAppBilling.Current.DisconnectAsync();
            }

            return purchases;
        }

        public async Task<PurchaseModel> BuyProductAsync(ProductModel product, string payload)
        {
            // Stays null if the connection fails, so callers must check for null as well as
            // catching ProductException.
            PurchaseModel model = default(PurchaseModel);

            try
            {
                var connected = await CrossInAppBilling.Current.ConnectAsync();
                if (connected)
                {
                    // The payload is passed straight through to the plugin purchase call.
                    var purchase = await CrossInAppBilling.Current.PurchaseAsync(product.ProductId, ItemType.InAppPurchase, payload);

                    if(purchase == null)
                    {
                        throw new ProductException(ProductException.ProductExceptionReason.kProductsServiceUnspecifiedError);
                    }
                    // Only Purchased yields a model. Canceled gets its own reason so callers can
                    // tell a user cancel from a failure. The ProductExceptions thrown here are not
                    // plugin exceptions, so they reach the caller through the general catch
                    // unchanged.
                    switch (purchase.State)
                    {
                        case PurchaseState.Purchased: break;
                        case PurchaseState.Canceled:
                            throw new ProductException(ProductException.ProductExceptionReason.kProductsServiceOperationCanceled);
                        default:
                            throw new ProductException(ProductException.ProductExceptionReason.kProductsServiceUnspecifiedError);
                    }
                    model = new IABPurchaseModel(purchase);
                }
            }
            catch (InAppBillingPurchaseException purchaseEx)
            {
                switch (purchaseEx.PurchaseError)
                {
                    case PurchaseError.BillingUnavailable:
                        throw new ProductException(ProductException.ProductExceptionReason.kProductsServiceBillingUnavailable, purchaseEx.Message, purchaseEx);
                    default:
                        throw new ProductException(ProductException.ProductExceptionReason.kProductsServiceUnspecifiedError, purchaseEx.Message, purchaseEx);
                }
            }
            catch (Exception ex)
            {
                throw;
            }
            finally
            {
                await CrossInAppBilling.Current.DisconnectAsync();
            }

            return model;
        }

        /// <summary>
        /// Consumes by product id and purchase token.
        /// </summary>
        public async Task ConsumePurchaseAsync(PurchaseModel purchase)
        {
            try
            {
                var connected = await CrossInAppBilling.Current.ConnectAsync();
                if (connected)
                {
                    var receipt = await CrossInAppBilling.Current.ConsumePurchaseAsync(purchase.ProductId, purchase.Token);
                }
            }
            catch(Exception ex)
            {
                // fail silently
            }
            finally
            {
                // Disconnects whether or not consumption succeeded.
                await CrossInAppBilling.Current.DisconnectAsync();
            }
        }

    }

}
