/*
 * Request sent for an in-app purchase. It carries the platform string and product id, plus the
 * purchase id, token, raw JSON response and signature of a completed purchase.
 */
using System;
using Framework.IO;
using Newtonsoft.Json;

namespace Game.Docs.Shared
{
	[Serializable]
	public class BuyIAPRequest
	{
        private string _os;
        private string _id;
        /// <summary>
        /// Purchase id and token default to an empty string. The JSON response and signature stay
        /// null when only the short constructor runs.
        /// </summary>
        private string _purchaseId = string.Empty;        
        private string _purchaseToken = string.Empty;        
        private string _jsonResponse;
        private string _signature;

        /// <summary>
        /// Json.NET builds instances through this constructor, then fills the other settable
        /// properties from the JSON.
        /// </summary>
        [JsonConstructor]
		public BuyIAPRequest(string strOS, string id)
		{
            _id = id;
            _os = strOS;
		}

        /// <summary>
        /// Runs the two-argument constructor first so id and OS are set, then stores the purchase
        /// data.
        /// </summary>
        public BuyIAPRequest(string strOS, string id, string purchaseId, string purchaseToken, string json, string signature) : this (strOS, id)
		{
            _purchaseId = purchaseId;
            _purchaseToken = purchaseToken;
			_jsonResponse = json;
			_signature = signature;
		}

        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public string PurchaseId
        {
            get { return _purchaseId; }
            set { _purchaseId = value; }
        }

        public string PurchaseToken
        {
            get { return _purchaseToken; }
            set { _purchaseToken = value; }
        }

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

        public string OS 
		{
            get { return _os; }
            set { _os = value; }
        }
    }
}
