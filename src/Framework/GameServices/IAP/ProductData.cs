/*
 * Describes one store product. Its identity fields (key, Android and iOS ids, type, availability)
 * are serialized from the inspector; title, price, description, currency and micro price stay
 * empty until SetInfoFromPlatform copies them from a store SKU after an inventory query.
 */
using System;
using UnityEngine;

namespace Framework.GameServices.IAP
{
    [Serializable]
    public class ProductData
    {
        public enum Type
        {
            /// <summary>
            /// Default value of an unset type field.
            /// </summary>
            None,
            NonConsumable,
            Consumable
        }

        [SerializeField]
        private string _key;
        [SerializeField]
        private string _androidId;
        [SerializeField]
        private string _iOS_Id;
        [SerializeField]
        private Type _type;
        [SerializeField]
        private bool _isAvailable; 

        /// <summary>
        /// These are private and not marked for serialization, so they are filled only at runtime.
        /// </summary>
        private string _title;
        private string _price;
        private string _description;

        private string _priceCurrencyCode;
        /// <summary>
        /// Price in millionths of the currency unit, e.g. 990000 for 0.99.
        /// </summary>
        private Int64 _priceAmountMicros = 0;

        public ProductData(string key, string androidId, string iOS_Id, ProductData.Type type, bool isAvailable)
        {
            _key = key;
            _androidId = androidId;
            _iOS_Id = iOS_Id;
            _type = type;
            _isAvailable = isAvailable;
        }

        #region Propierties

        public string Key
        {
            get { return _key; }
        }

        public string Id
        {
            // Returns the Android id only; the iOS id shows up only in ToString.
            get
            {
                return _androidId;
            }
        }

        public Type ProductType
        {
            get { return _type; }
        }

        public string Title
        {
            get { return _title; }
        }

        public string Description
        {
            get { return _description; }
        }

        public string Price
        {
            get { return _price; }
        }

        public string PriceCurrencyCode
        {
            get { return _priceCurrencyCode; }
        }

        public Int64 PriceAmountMicros
        {
            get { return _priceAmountMicros; }
        }

        public bool IsAvailable
        {
            get { return _isAvailable; }
        }
        #endregion

        public override string ToString()
        {
            return string.Format("[ProductData[: Key: {0} AndroidId: {1}, iOS_Id: {2}, Type {3}, Title: {4}, Price: {5}, Description: {6}, PriceCurrencyCode: {7}, PriceAmountMicros: {8}]",
                _key, _androidId, _iOS_Id, _type, _title, _price, _description, _priceCurrencyCode, _priceAmountMicros);
        }

        /// <summary>
        /// Also marks the product available, overriding the inspector value; skuInfo must be
        /// non-null.
        /// </summary>
        public void SetInfoFromPlatform(Prime31.GoogleSkuInfo skuInfo)
        {
            _title = skuInfo.title;
            _price = skuInfo.price;
            _description = skuInfo.description;
            _priceCurrencyCode = skuInfo.priceCurrencyCode;
            _priceAmountMicros = skuInfo.priceAmountMicros;
            _isAvailable = true;
        }
    }
}
