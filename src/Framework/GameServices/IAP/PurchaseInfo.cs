/*
 * Records one purchase in a platform-neutral form. It is built from a GooglePurchase by copying
 * its order id, product id, token, signature and raw JSON and mapping its state, and IAPProxy
 * passes it through its purchase, pending and restore events.
 */
namespace Framework.GameServices.IAP
{
    public class PurchaseInfo
    {
        /// <summary>
        /// GetState only ever yields Purchased, Refunded or Failed.
        /// </summary>
        public enum State
        {
            Purchased,
            Failed,
            Purchasing,
            Restored,
            Deferred,
            Refunded
        }

        private string _purchaseId;
        private string _productId;
        private State _state;
        private string _purchaseToken;
        private string _jsonResponse;
        private string _signature;
        
        /// <summary>
        /// Leaves every string null and the state at Purchased, the enum's first value.
        /// </summary>
        public PurchaseInfo()
        {
          
        }

        public PurchaseInfo(Prime31.GooglePurchase googlePurchase)
        {
            _purchaseId = googlePurchase.orderId;
            _productId = googlePurchase.productId;
            _state = GetState(googlePurchase.purchaseState);
            _purchaseToken = googlePurchase.purchaseToken;
            _signature = googlePurchase.signature;
            _jsonResponse = googlePurchase.originalJson;
        }

        public string PurchaseId
        {
            get { return _purchaseId; }
        }

        public string ProductId
        {
            get { return _productId; }
        }

        public State PurchaseState
        {
            get { return _state; }
        }

        public string PurchaseToken
        {
            get { return _purchaseToken; }
        }

        /// <summary>
        /// JsonResponse and Signature are the only values that can change after construction.
        /// </summary>
        public string JsonResponse
        {
            get { return _jsonResponse; }
            set { _jsonResponse = value; }
        }

        public string Signature
        {
            get { return _signature; }
            set { _signature = value; }
        }

        public override string ToString()
        {
            return string.Format("[ProductData[: PurchaseId: {0} ProductId: {1}, State: {2}, PurchaseToken {3}]",
                _purchaseId, _productId, _state, _purchaseToken);
        }

        /// <summary>
        /// Any Google state other than Purchased or Refunded maps to Failed, so all those states
        /// look the same to callers.
        /// </summary>
        private State GetState(Prime31.GooglePurchase.GooglePurchaseState purchaseState)
        {
            switch (purchaseState)
            {
                case Prime31.GooglePurchase.GooglePurchaseState.Purchased:
                    return State.Purchased;
                case Prime31.GooglePurchase.GooglePurchaseState.Refunded:
                    return State.Refunded;
            }
            return State.Failed;
        }
    }
}
