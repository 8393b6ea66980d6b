/*
 * Submits a batch of store purchases to the server one at a time and confirms each one with the
 * IAP proxy. The constructor copies the purchases into a queue, and BeginTask does nothing.
 * UpdateTask sends the head of the queue whenever no request is pending, and finishes the task
 * once the queue is empty. Replies go to OnRequestBuyIAPResponse. For accepted and for duplicated
 * submissions alike, it applies any returned user state and purchase information and asks the
 * proxy to confirm the last submitted purchase.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using Framework.Utils.Tasks;
using Framework.Network;
using Game.Docs.Shared;
using Framework.IO.DocumentService;
using Game.Screens;
using Framework.GUI;
using Newtonsoft.Json.Linq;
using System.Collections.ObjectModel;
using Framework.Utils.Patterns;
using Framework.GameServices.IAP;
using Game.Network;

namespace Game.Tasks
{
    public class ConfirmIAPTaskResult : Framework.Utils.Tasks.TaskResult
    {
        public ServerUserState NewServerUserState;
    }

    public class ConfirmIAPTask : NetworkTask
    {
        /// <summary>
        /// Queue of purchases not yet submitted. A null collection in the constructor gives an
        /// empty queue, so the task finishes on its first update.
        /// </summary>
        private List<PurchaseInfo> _purchases = null;
        /// <summary>
        /// The purchase most recently submitted. The response handler confirms this purchase, not
        /// one read from the reply.
        /// </summary>
        private PurchaseInfo _pendingConfirmPurchaseInfo = null;
        /// <summary>
        /// Set while a submit is outstanding; UpdateTask sends nothing while it is true.
        /// </summary>
        private bool _pending = false;

        public ConfirmIAPTask(ReadOnlyCollection<PurchaseInfo> purchases)
        {
            _purchases = new List<PurchaseInfo>();
            if (purchases != null)
            {
                foreach (var purchase in purchases)
                {
                    _purchases.Add(purchase);
                }
            }
        }

        override public void BeginTask()
        {
        }

        public override void UpdateTask(float fElapsed)
        {
            if (_pending)
            {
                return;
            }

            // Example: with purchases [A, B] and nothing pending, an update sends A and leaves
            // [B]. The task is marked finished only on an update that finds the queue empty and
            // nothing pending.
            if (_purchases.Count > 0)
            {
                SendSubmitIAP(_purchases[0]);
                _purchases.RemoveAt(0);
            } else
            {
                _bIsFinished = true;
            }
        }

        public override void EndTask(bool bSave = true)
        {
            base.EndTask(true);
        }

        void OnRequestBuyIAPResponse(Framework.Network.NetworkMessage message)
        {
            base.OnMessageResponse(message);
            
            if(message.State == NetworkMessage.MessageState.HasResponse)
            {
                int Result = message.JSONResponse["Result"].Value<int>();
                if (Result == (int)CommandResult.CommandOK)
                {
                    // Any exception thrown while parsing or applying the reply is discarded, and
                    // the rest of this branch is skipped.
                    try
                    {
                        string data = message.JSONResponse["BuyIAPResponse"].Value<string>();
                        BuyIAPResponse response = CommandBuilder.Deserialize<BuyIAPResponse>(data, null);
                        if (response != null && response.NewServerUserState != null)
                        {
                            Singleton<BoardBehaviour>.Instance.ApplyNewServerUserState(response.NewServerUserState);
                        }
                        if (_pendingConfirmPurchaseInfo != null)
                        {
                            Singleton<IAPProxy>.Instance.LaunchConfirmPurchase(_pendingConfirmPurchaseInfo);
                        }

                        UpdateBoardInformation(response.NewServerUserState, response.PurchaseInformation);
                    }
                    catch (System.Exception) { }
                }
                else if (Result == (int)CommandResult.CommandDuplicatedIAP)
                {
                    try
                    {
                        // confirm this duplicated request so it stops coming...
                        string data = message.JSONResponse["BuyIAPResponse"].Value<string>();
                        BuyIAPResponse response = CommandBuilder.Deserialize<BuyIAPResponse>(data, null);
                        // Unlike the OK branch, the user state here is applied only through
                        // UpdateBoardInformation, which requires purchase information.
                        if (_pendingConfirmPurchaseInfo != null)
                        {
                            Singleton<IAPProxy>.Instance.LaunchConfirmPurchase(_pendingConfirmPurchaseInfo);
                        }
                        UpdateBoardInformation(response.NewServerUserState, response.PurchaseInformation);
                    }
                    catch (System.Exception) { }
                }
            }
        }

        void UpdateBoardInformation(ServerUserState NewServerUserState, PurchaseInfoDoc purchaseInformation)
        {
            // Without purchase information nothing is applied, including the server user state
            // passed alongside it.
            if(purchaseInformation == null)
            {
                return; //invalid
            }
            // Both checks avoid touching the board or user when either singleton is not available.
            if (Singleton<BoardBehaviour>.Instance != null &&
               Singleton<BoardBehaviour>.Instance.User != null)
            {
                Singleton<BoardBehaviour>.Instance.User.PurchaseInformation = purchaseInformation;
                Singleton<BoardBehaviour>.Instance.ApplyNewServerUserState(NewServerUserState);
            }
        }

        protected override System.Type GetResultType()
        {
            return typeof(ConfirmIAPTaskResult);
        }

        void SendSubmitIAP(PurchaseInfo purchaseInfo)
        {
            _pending = true;
            _pendingConfirmPurchaseInfo = purchaseInfo;
            // The store's product id is mapped to the proxy's product data, whose Key is what the
            // server request carries.
            ProductData productData = Singleton<IAPProxy>.Instance.GetProductDataById(purchaseInfo.ProductId);

            if(productData != null)
            {
                BuyIAPRequest req = new BuyIAPRequest(GameConstants.MyOS, productData.Key, purchaseInfo.PurchaseId, purchaseInfo.PurchaseToken, purchaseInfo.JsonResponse, purchaseInfo.Signature);
            
                Framework.Utils.Patterns.Singleton<NetworkScheduler>.Instance.ScheduleMessage(CommandBuilder.BuildCommandBuyIAP(req), OnRequestBuyIAPResponse, -1f);
            } else
            {
                // Unknown product: the pending flag is cleared so the next update moves on to the
                // following purchase. This one is left unsubmitted and unconfirmed.
                _pending = false;
            }
        }
    }
}
