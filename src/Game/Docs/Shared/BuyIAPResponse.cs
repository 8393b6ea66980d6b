/*
 * Reply to an in-app purchase, carrying the purchase information, the updated server user state
 * and an integer server error code.
 */
using System;


namespace Game.Docs.Shared
{
    [Serializable]
    public class BuyIAPResponse
    {
        private PurchaseInfoDoc _purchaseInfoDoc;
        private ServerUserState _newServerUserState;

        /// <summary>
        /// The constructor does not set this, so it is 0 until assigned.
        /// </summary>
        private int _serverErrorCode;

        /// <summary>
        /// This is the only constructor, so every response is built with purchase info and user
        /// state arguments, which may be null.
        /// </summary>
        public BuyIAPResponse(PurchaseInfoDoc purchaseInfoDoc, ServerUserState newServerUserState)
        {
            _purchaseInfoDoc = purchaseInfoDoc;
            _newServerUserState = newServerUserState;
        }

        public PurchaseInfoDoc PurchaseInformation
        {
            get { return _purchaseInfoDoc; }
            set { _purchaseInfoDoc = value; }
        }

        public ServerUserState NewServerUserState
        {
            get { return _newServerUserState; }
            set { _newServerUserState = value; }
        }

        public int ServerErrorCode
        {
            get { return _serverErrorCode; }
            set { _serverErrorCode = value; }
        }
    }
}
