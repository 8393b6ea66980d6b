using System;
using System.Collections.Generic;

namespace Game.Docs.Shared
{
	[Serializable]//GameCenter only supports script files to be marked with [Serializable] so it cannot be put inside GameUser self class so we need an extra class to contain that information
	public class PurchaseInfoDoc
	{
		private List<PurchasesData> _purchases = new List<PurchasesData>();

		public PurchaseInfoDoc()
		{
			_purchases = new List<PurchasesData>();
		}

		public List<PurchasesData> Purchases
		{
			get
			{
				return _purchases;
			}
			set
			{
				_purchases = value;
			}
		}

		/// <summary>
		/// Appends without checking for duplicates, so the same purchase id is recorded twice
		/// unless the caller tests ConstainPurchase first.
		/// </summary>
		public void AddPurchases(string purchaseId, string packageId)
		{
			_purchases.Add( new PurchasesData(){ Id = purchaseId, PackageId = packageId });
		}

		/// <summary>
		/// Linear, case-sensitive ordinal match on Id. A null argument matches an entry whose Id is
		/// null.
		/// </summary>
		public bool ConstainPurchase(string purchaseID)
		{
			foreach(var purchase in _purchases)
			{
				if(string.Equals(purchaseID, purchase.Id))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Same match, against PackageId.
		/// </summary>
		public bool ConstainPackage(string purchaseKey)
		{
			foreach(var purchase in _purchases)
			{
				if(string.Equals(purchaseKey, purchase.PackageId))
				{
					return true;
				}
			}
			
			return false;
		}

		[Serializable]//GameCenter only supports script files to be marked with [Serializable] so it cannot be put inside GameUser self class so we need an extra class to contain that information
		public class PurchasesData
		{
			public string Id{ get; set; }
			public string PackageId{ get; set; }
		}
	}
}
