/*
 * Wraps the GoogleIAB plugin behind one component. It keeps the configured catalogue of
 * ProductData, forwards store requests to the plugin, and turns the plugin's asynchronous
 * callbacks into the five public delegate events. Awake subscribes the handlers and Init starts
 * the plugin once; the billing-supported callback then runs an inventory query that fills each
 * product's store info and, when a restore or pending request is flagged, rebuilds the cached
 * purchase list. A non-consumable purchase ends in a Success result straight from the purchase
 * callback, while a consumable first raises the pending-confirm event and needs
 * LaunchConfirmPurchase to consume it before Success is reported.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Framework.Utils.Patterns;
using Framework.Analytics;

namespace Framework.GameServices.IAP {
	public class IAPProxy : Singleton<IAPProxy> 
	{

        public enum PurchaseResult
        {
            Success,
            Fail,
            ItemAlreadyOwned,
            ProductDataNotFound
        }

        public delegate void OnRequestProductDataDelegate(bool success, ReadOnlyCollection<ProductData> products);
        public delegate void OnRequestPendingTransactionDelegate(bool success, ReadOnlyCollection<PurchaseInfo> purchases);
        public delegate void OnPurchaseProductDelegate(PurchaseResult result, ProductData productData, PurchaseInfo purchaseInfo);
        public delegate void OnPendingConfirmTransactionDelegate(bool success, ProductData productData, PurchaseInfo purchaseInfo);
        public delegate void OnRestoreProductsDelegate(bool success, List<PurchaseInfo> purchaseInfos);

        public const bool UseServerValidation = true;
        /// <summary>
        /// Sent as the developer payload with purchaseProduct and read back in
        /// OnPurchaseSucceededCallback to choose between the consumable and non-consumable paths.
        /// </summary>
        private const string ConsumablePayload = "consume";
        private const string NonConsumablePayload = "nonconsume";

        /// <summary>
        /// These are plain delegate fields, so assigning with = replaces every earlier subscriber;
        /// each is invoked only after a null check.
        /// </summary>
        public OnRequestProductDataDelegate OnRequestProductDataEvent;
        public OnRequestPendingTransactionDelegate OnRequestPendingTransactionEvent;
        public OnPurchaseProductDelegate OnPurchaseProductEvent;
        public OnPendingConfirmTransactionDelegate OnPendingConfirmTransactionEvent;
        public OnRestoreProductsDelegate OnRestoreProductsEvent;

        /// <summary>
        /// Key handed to GoogleIAB.init in Init.
        /// </summary>
        [SerializeField]
        private string _androidPublicKey = string.Empty;

		/// <summary>
		/// Catalogue edited in the inspector; its order sets the order of ids sent in every
		/// inventory query.
		/// </summary>
		[SerializeField]
		private List<ProductData> _products = new List<ProductData>();

        /// <summary>
        /// Makes Init run only once.
        /// </summary>
        private bool _isInit;
        private bool _supportedBilling;
        /// <summary>
        /// Set true by any successful inventory query, set false when LaunchRequestProductData
        /// starts one or when a query fails with no restore flagged.
        /// </summary>
        private bool _requestProductData;
        /// <summary>
        /// This and _wantPendingTransaction mark which events the next successful inventory query
        /// with a non-null purchase list must raise; that query clears both.
        /// </summary>
        private bool _wantRestore;
        private bool _wantPendingTransaction;

        /// <summary>
        /// Product of the most recent LaunchPurchase, read by the success callback for analytics
        /// price data and by the failure callback for an already-owned lookup.
        /// </summary>
        private ProductData _currentProductDataToPurchase;
        /// <summary>
        /// Purchases from the last inventory query run for a restore or pending request; replaced,
        /// not appended to, each time.
        /// </summary>
        private List<PurchaseInfo> _purchaseInfoList = new List<PurchaseInfo>();

        #region PUBLIC METHODS
        public bool SupportedBilling 
        {
            get { return _supportedBilling; }
        }

        public bool IsRequestProductData 
        {
            get { return _requestProductData; }
        }

        /// <summary>
        /// Counts products flagged available; SetInfoFromPlatform flags every product the store
        /// returns. E.g. three products, none flagged in the inspector, two returned in skuInfos,
        /// gives 2.
        /// </summary>
        public int ProductAvailableCount
        {
            get
            {
                int count = 0;
                foreach (ProductData data in _products)
                {
                    if (data.IsAvailable)
                    {
                        count++;
                    }
                }
                return count;
            }
        }

        public ReadOnlyCollection<ProductData> Products
        {
            // AsReadOnly wraps the current list without copying, so the view shows later changes
            // until SetProductData swaps the list.
            get { return _products.AsReadOnly(); }
        }

        public void SetProductData(List<ProductData> productList)
        {
            // Keeps the caller's list by reference; later lookups and inventory queries use it.
            _products = productList;
        }

        /// <summary>
        /// Linear search returning the first product whose Key matches, or null; with duplicate
        /// keys the later entries are never found.
        /// </summary>
        public ProductData GetProductDataByKey(string key)
        {
            foreach (ProductData data in _products)
            {
                if (string.Equals(key, data.Key))
                {
                    return data;
                }
            }
            return null;
        }

        /// <summary>
        /// Same search on the Android id that the store callbacks report.
        /// </summary>
        public ProductData GetProductDataById(string id)
        {
            foreach (ProductData data in _products)
            {
                if (string.Equals(id, data.Id))
                {
                    return data;
                }
            }
            return null;
        }

        /// <summary>
        /// Runs once, and later calls return without touching the flags. The flags set here are
        /// answered by the first successful inventory query, which the billing-supported callback
        /// starts.
        /// </summary>
        public void Init(bool wantRestore = false, bool wantPendingTransaction = false)
        {

            if (_isInit)
            {
                return;
            }

            _wantRestore = wantRestore;
            _wantPendingTransaction = wantPendingTransaction;

            Prime31.GoogleIAB.init(this._androidPublicKey);
            Prime31.GoogleIAB.enableLogging(UnityEngine.Debug.isDebugBuild);
            Prime31.GoogleIAB.setAutoVerifySignatures(false); /// We use our server validation

            _isInit = true;
        }

        /// <summary>
        /// The product is recorded before the plugin call because both purchase callbacks read
        /// _currentProductDataToPurchase. An unknown key reports Fail at once without a store call.
        /// </summary>
        public void LaunchPurchase(string key)
        {
            ProductData data = GetProductDataByKey(key);
            if (data != null)
            {
                _currentProductDataToPurchase = data;
                Prime31.GoogleIAB.purchaseProduct(data.Id, data.ProductType == ProductData.Type.Consumable ? ConsumablePayload : NonConsumablePayload);
            }
            else
            {
                InvokePurchaseProduct(PurchaseResult.Fail, null, null);
            }
        }

        public void OnPurchasedCompleted(bool success, string error)
        {

        }

        /// <summary>
        /// Second step for a pending purchase. A non-consumable reports Success immediately; a
        /// consumable is consumed, and its Success comes later from
        /// OnConsumePurchaseSucceededCallback. A null argument is ignored, and an unknown product
        /// id reports ProductDataNotFound.
        /// </summary>
        public void LaunchConfirmPurchase(PurchaseInfo purchaseInfo)
        {
            if (purchaseInfo == null)
            {
                return;
            }

            ProductData productData = GetProductDataById(purchaseInfo.ProductId);
            if (productData != null)
            {
                if (productData.ProductType == ProductData.Type.NonConsumable)
                {
                    InvokePurchaseProduct(PurchaseResult.Success, productData, purchaseInfo);
                }
                else
                {
                    Prime31.GoogleIAB.consumeProduct(productData.Id);
                }
            }
            else
            {
                InvokePurchaseProduct(PurchaseResult.ProductDataNotFound, null, null);
            }
        }

        public void LaunchRestore()
        {
            // The next successful inventory query will raise OnRestoreProductsEvent with the owned
            // purchases.
            _wantRestore = true;
            Prime31.GoogleIAB.queryInventory(GetProductIds());
        }

        public void LaunchRequestProductData()
        {
            // IsRequestProductData reads false until the query answers through
            // OnRequestProductDataEvent.
            _requestProductData = false;
            Prime31.GoogleIAB.queryInventory(GetProductIds());
        }

        public void LaunchRequestPendingTransaction()
        {
            // The next successful inventory query will raise OnRequestPendingTransactionEvent with
            // the owned purchases.
            _wantPendingTransaction = true;
            Prime31.GoogleIAB.queryInventory(GetProductIds());
        }

        public override void Awake()
        {
			base.Awake ();	
            RegisterEvents();
        }

        #endregion

        #region PRIVATE METHODS

        /// <summary>
        /// Each handler is removed before it is added, so repeated calls leave one subscription per
        /// handler and no duplicate callbacks.
        /// </summary>
        private void RegisterEvents()
        {
            Prime31.GoogleIABManager.billingSupportedEvent -= OnBillingSupportedCallback;
            Prime31.GoogleIABManager.billingSupportedEvent += OnBillingSupportedCallback;
            Prime31.GoogleIABManager.billingNotSupportedEvent -= OnBillingNotSupportedCallback;
            Prime31.GoogleIABManager.billingNotSupportedEvent += OnBillingNotSupportedCallback;
            Prime31.GoogleIABManager.queryInventorySucceededEvent -= OnQueryInventorySucceededCallback;
            Prime31.GoogleIABManager.queryInventorySucceededEvent += OnQueryInventorySucceededCallback;
            Prime31.GoogleIABManager.queryInventoryFailedEvent -= OnQueryInventoryFailedCallback;
            Prime31.GoogleIABManager.queryInventoryFailedEvent += OnQueryInventoryFailedCallback;
            Prime31.GoogleIABManager.purchaseCompleteAwaitingVerificationEvent -= OnPurchaseCompleteAwaitingVerificationCallback;
            Prime31.GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += OnPurchaseCompleteAwaitingVerificationCallback;
            Prime31.GoogleIABManager.purchaseSucceededEvent -= OnPurchaseSucceededCallback;
            Prime31.GoogleIABManager.purchaseSucceededEvent += OnPurchaseSucceededCallback;
            Prime31.GoogleIABManager.purchaseFailedEvent -= OnPurchaseFailedCallback;
            Prime31.GoogleIABManager.purchaseFailedEvent += OnPurchaseFailedCallback;
            Prime31.GoogleIABManager.consumePurchaseSucceededEvent -= OnConsumePurchaseSucceededCallback;
            Prime31.GoogleIABManager.consumePurchaseSucceededEvent += OnConsumePurchaseSucceededCallback;
            Prime31.GoogleIABManager.consumePurchaseFailedEvent -= OnConsumePurchaseFailedCallback;
            Prime31.GoogleIABManager.consumePurchaseFailedEvent += OnConsumePurchaseFailedCallback;
        }

        /// <summary>
        /// Builds the ids in catalogue order for queryInventory; an empty catalogue gives an empty
        /// array.
        /// </summary>
        private string[] GetProductIds()
        {
            string[] items = new string[_products.Count];
            for (int i = 0; i < _products.Count; i++)
            {
                items [i] = _products [i].Id;
            }
            return items;
        }

        /// <summary>
        /// A non-null list is reported as success, null as failure; nothing happens without a
        /// subscriber.
        /// </summary>
        private void InvokeRequestProductData(ReadOnlyCollection<ProductData> productList)
        {
            if (productList != null)
            {
                if (OnRequestProductDataEvent != null)
                {
                    OnRequestProductDataEvent(true, productList);
                }
            }
            else
            {
                if (OnRequestProductDataEvent != null)
                {
                    OnRequestProductDataEvent(false, null);
                }
            }
        }

        private void InvokeRequestPendingTransaction(List<PurchaseInfo> purchasesList)
        {
            if (purchasesList != null)
            {
                if (OnRequestPendingTransactionEvent != null)
                {
                    // The same pattern, but the list is handed on as a read-only wrapper.
                    OnRequestPendingTransactionEvent(true, purchasesList.AsReadOnly());
                }
            }
            else
            {
                if (OnRequestPendingTransactionEvent != null)
                {
                    OnRequestPendingTransactionEvent(false, null);
                }
            }
        }

        private void InvokeRestoreProducts(List<PurchaseInfo> purchaseInfoList)
        {
            if (purchaseInfoList != null)
            {
                if (OnRestoreProductsEvent != null)
                {
                    // Passes the list itself, so the subscriber shares _purchaseInfoList.
                    OnRestoreProductsEvent(true, purchaseInfoList);
                }
            }
            else
            {
                if (OnRestoreProductsEvent != null)
                {
                    OnRestoreProductsEvent(false, null);
                }
            }
        }

        /// <summary>
        /// The success branch is keyed on purchaseInfo, not on result. With a null purchaseInfo
        /// productData is dropped too, so Fail and ProductDataNotFound always arrive with two
        /// nulls.
        /// </summary>
        private void InvokePurchaseProduct(PurchaseResult result, ProductData productData, PurchaseInfo purchaseInfo)
        {
            if (purchaseInfo != null)
            {
                if (OnPurchaseProductEvent != null)
                {
                    OnPurchaseProductEvent(result, productData, purchaseInfo);
                }
            }
            else
            {
                if (OnPurchaseProductEvent != null)
                {
                    OnPurchaseProductEvent(result, null, null);
                }
            }
        }

        /// <summary>
        /// Reports true with both values when purchaseInfo is set; productData can still be null if
        /// the id is not in the catalogue.
        /// </summary>
        private void InvokePendingConfirmTransaction(ProductData productData, PurchaseInfo purchaseInfo)
        {
            if (purchaseInfo != null)
            {
                if (OnPendingConfirmTransactionEvent != null)
                {
                    OnPendingConfirmTransactionEvent(true, productData, purchaseInfo);
                }
            }
            else
            {
                if (OnPendingConfirmTransactionEvent != null)
                {
                    OnPendingConfirmTransactionEvent(false, null, null);
                }
            }
        }

        /// <summary>
        /// Looks up the purchase list from the last restore or pending query; null if the id is
        /// absent or no such query has run.
        /// </summary>
        private PurchaseInfo GetPurchaseInfo(string productId)
        {
            foreach (PurchaseInfo info in _purchaseInfoList)
            {
                if (string.Equals(info.ProductId, productId))
                {
                    return info;
                }
            }
            return null;
        }

        #endregion

        #region GOOGLEIAB CALLBACK EVENTS
        // ERROR CODE http://developer.android.com/reference/com/android/vending/billing/IInAppBillingService.html
        // BILLING_RESPONSE_RESULT_OK 						= 0
        // BILLING_RESPONSE_RESULT_USER_CANCELED 			= 1
        // BILLING_RESPONSE_RESULT_SERVICE_UNAVAILABLE 		= 2
        // BILLING_RESPONSE_RESULT_BILLING_UNAVAILABLE 		= 3
        // BILLING_RESPONSE_RESULT_ITEM_UNAVAILABLE 		= 4
        // BILLING_RESPONSE_RESULT_DEVELOPER_ERROR 			= 5
        // BILLING_RESPONSE_RESULT_ERROR 					= 6
        // BILLING_RESPONSE_RESULT_ITEM_ALREADY_OWNED 		= 7
        // BILLING_RESPONSE_RESULT_ITEM_NOT_OWNED 			= 8

        private void OnBillingSupportedCallback()
        {
            // Queries inventory right away, which fills product info and serves any restore or
            // pending request flagged by Init.
            _supportedBilling = true;
            Prime31.GoogleIAB.queryInventory(GetProductIds());
        }

        private void OnBillingNotSupportedCallback(string error)
        {
            _supportedBilling = false;
        }

        /// <summary>
        /// Runs for every successful query, whatever started it.
        /// </summary>
        private void OnQueryInventorySucceededCallback(List<Prime31.GooglePurchase> purchases, List<Prime31.GoogleSkuInfo> skuInfos)
        {
            _requestProductData = true;

            // Only store SKUs whose id matches a catalogue product update it; other SKUs are
            // ignored.
            if (skuInfos != null)
            {
                foreach (Prime31.GoogleSkuInfo skuInfo in skuInfos)
                {
                    ProductData product = GetProductDataById(skuInfo.productId);
                    if (product != null)
                    {
                        product.SetInfoFromPlatform(skuInfo);
                    }
                }
            }

            // Product data is reported on every successful query, including queries started for a
            // restore or a pending request.
            InvokeRequestProductData(Products);

            // With a null purchase list both request flags stay set for the next query.
            if (purchases != null)
            {
                if (_wantRestore || _wantPendingTransaction)
                {
                    // A fresh list, so purchases from an earlier query do not linger.
                    _purchaseInfoList = new List<PurchaseInfo>();
                    foreach (Prime31.GooglePurchase purchase in purchases)
                    {
                        PurchaseInfo info = new PurchaseInfo(purchase);
                        _purchaseInfoList.Add(info);
                    }
                    // When both flags are set, the same list feeds both events, pending first.
                    if (_wantPendingTransaction)
                    {
                        InvokeRequestPendingTransaction(_purchaseInfoList);
                    }
                    if (_wantRestore)
                    {
                        InvokeRestoreProducts(_purchaseInfoList);
                    }
                    _wantRestore = false;
                    _wantPendingTransaction = false;
                } 
            }
        }

        private void OnQueryInventoryFailedCallback(string error)
        {
            // A failure goes to restore if one is flagged, otherwise to product data;
            // _wantPendingTransaction stays set and no pending event is raised.
            if (_wantRestore)
            {
                _wantRestore = false;
                InvokeRestoreProducts(null);
            }
            else
            {
                _requestProductData = false;
                InvokeRequestProductData(null);
            }
        }

        private void OnPurchaseCompleteAwaitingVerificationCallback(string purchaseData, string signature)
        {

        }
        
        private void OnPurchaseSucceededCallback(Prime31.GooglePurchase purchase)
        {
            if (purchase != null)
            {
                // Price micros divided by 10000 give hundredths of the currency, e.g. 1990000
                // micros (1.99) becomes 199. The price comes from the product remembered by
                // LaunchPurchase, not from the purchase.
                AppStatsManager.Instance.NewEventBusiness(_currentProductDataToPurchase.PriceCurrencyCode, (int)(_currentProductDataToPurchase.PriceAmountMicros / 10000),
                    purchase.packageName, purchase.productId, "Shop",
                    purchase.originalJson, purchase.signature);

                // Any payload other than the non-consumable one takes the consumable path.
                if (string.Equals(purchase.developerPayload, NonConsumablePayload))
                {
                    PurchaseInfo purchaseInfo = new PurchaseInfo(purchase);
                    InvokePurchaseProduct(PurchaseResult.Success, GetProductDataById(purchase.productId), purchaseInfo);
                }
                else
                {
                    PurchaseInfo purchaseInfo = new PurchaseInfo(purchase);
                    // Wait for the user to consume the product
					InvokePendingConfirmTransaction(GetProductDataById(purchase.productId), purchaseInfo);
                }
            }
            else
            {
                InvokePurchaseProduct(PurchaseResult.Fail, null, null);
            }

        }

        private void OnPurchaseFailedCallback(string error, int response)
        {
            // Item already owned: whether or not a cached purchase is found, a pending-transaction
            // query starts, so the owned purchase comes back through
            // OnRequestPendingTransactionEvent rather than a purchase result.
            if (response == 7) //BILLING_RESPONSE_RESULT_ITEM_ALREADY_OWNED
            {
                PurchaseInfo purchaseInfo = null;
                if (_currentProductDataToPurchase != null)
                {
                    purchaseInfo = GetPurchaseInfo(_currentProductDataToPurchase.Id);
                    if (purchaseInfo == null)
                    {
                        LaunchRequestPendingTransaction();
                        return;
                    }
                }
				
				LaunchRequestPendingTransaction();

            }
            else if (response == 1)
            {
                // User canceled also starts a pending-transaction query instead of reporting Fail.
                LaunchRequestPendingTransaction();
            }
            else
            {
                // Every other response code reports Fail with no product.
                InvokePurchaseProduct(PurchaseResult.Fail, null, null);
            }

        }

        /// <summary>
        /// Last step of a consumable purchase started through LaunchConfirmPurchase.
        /// </summary>
        private void OnConsumePurchaseSucceededCallback(Prime31.GooglePurchase purchase)
        {
            if (purchase != null)
            {
                PurchaseInfo purchaseInfo = new PurchaseInfo(purchase);
                InvokePurchaseProduct(PurchaseResult.Success, GetProductDataById(purchase.productId), purchaseInfo);
            }
            else
            {
                InvokePurchaseProduct(PurchaseResult.Fail, null, null);
            }

        }

        private void OnConsumePurchaseFailedCallback(string error)
        {
            InvokePurchaseProduct(PurchaseResult.Fail, null, null);
        }

        #endregion
    }
}
