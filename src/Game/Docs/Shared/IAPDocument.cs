/*
 * Holds the catalogue of in-app purchase packages, each with store ids, a visibility flag, a
 * currency type and a reward amount. GetAvailableIAPData filters the visible packages of one
 * currency, GetPackageByID finds a package by ID, and GetPackageReward turns a package into a
 * Currency carrying its Reward in the field for its currency type.
 */
using System;
using System.Collections.Generic;
using Framework.IO.DocumentService;
using Framework.Utils.Patterns;

namespace Game.Docs.Shared
{
    [Serializable]
    public class IAPDocument : Document
    {
        [Serializable]
        public class Package
        {
            public string ID { get; set; }

            public string AndroidId { get; set; }

            public string iOS_Id { get; set; }

            public bool Show { get; set; }

            public eCurrencyType CurrencyType { get; set; }

            public bool IsPurchase { get; set; }

            public string PurchaseType { get; set; }

            public int TicketCost { get; set; }

            public int Reward { get; set; }
        }

        private List<Package> _packages = new List<Package>();

        public List<Package> Packages
        {
            get { return _packages; }
            set { _packages = value; }
        }

        /// <summary>
        /// Returns a new list in catalogue order, empty when nothing matches.
        /// </summary>
        public List<Package> GetAvailableIAPData(eCurrencyType currencyType)
        {
            List<Package> ret = new List<Package>();
            foreach (var package in _packages)
            {
                if (package.Show && package.CurrencyType == currencyType)
                {
                    ret.Add(package);
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns the first package whose ID equals id with ordinal string comparison, or null
        /// when none does.
        /// </summary>
        public Package GetPackageByID(string id)
        {
            foreach (var package in _packages)
            {
                if (package.ID == id)
                {
                    return package;
                }
            }

            return null;
        }

        /// <summary>
        /// Adds Reward to the one field matching the currency type: premiumCoins with Reward 500
        /// gives PremiumCoins 500. A type outside these five cases leaves every field at Currency's
        /// defaults.
        /// </summary>
        public Currency GetPackageReward(Package package)
        {
            Currency reward = new Currency();
            switch (package.CurrencyType)
            {
                case eCurrencyType.coins:
                    reward.Coins += package.Reward;
                    break;

                case eCurrencyType.premiumCoins:
                    reward.PremiumCoins += package.Reward;
                    break;

                case eCurrencyType.food:
                    reward.Food += package.Reward;
                    break;

                case eCurrencyType.satisfaction:
                    reward.Satisfaction += package.Reward;
                    break;

                case eCurrencyType.experience:
                    reward.Experience += package.Reward;
                    break;
            }
            return reward;
        }
    }
}
