/*
 * Runs an in-app purchase from the store step to server validation. The constructor hooks the
 * task's purchase and pending-confirm callbacks onto the IAPProxy singleton. BeginTask either
 * starts a store purchase or, for non-purchase packages, builds a request directly. Store
 * callbacks fill _request and raise _launchCommand, and the next UpdateTask sends it once to the
 * server. The server reply stores rewarded animals, builds the result, confirms any pending store
 * transaction and updates purchase information and user state on the board.
 */
using Framework.GameServices.IAP;
using Framework.IO.DocumentService;
using Framework.Network;
using Framework.Utils.Patterns;
using Game.Docs.Shared;
using Game.Network;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using UnityEngine;
namespace Game.Tasks
{
	public class BuyIAPTaskResult : Framework.Utils.Tasks.TaskResult
	{
		public Game.Docs.Shared.ServerUserState NewServerUserState;
		public List<Game.Docs.Shared.AnimalInstance> NewAnimalsRewarded;
	}
	public class BuyIAPTask : NetworkTask
	{
		private Game.Docs.Shared.IAPDocument.Package _package;
		private Game.Docs.Shared.BuyIAPRequest _request;
		/// <summary>
		/// Set by BeginTask or a store callback and consumed by UpdateTask, so the network send
		/// happens in the update loop rather than inside the callback.
		/// </summary>
		private bool _launchCommand;
		/// <summary>
		/// Kept so the store transaction is confirmed only after the server answered with result 0
		/// or 27.
		/// </summary>
		private PurchaseInfo _pendingConfirmPurchaseInfo;
		public BuyIAPTask(Game.Docs.Shared.IAPDocument.Package package)
		{
			this._package = package;
			// Plain assignment replaces any handler already on IAPProxy, so the most recently
			// constructed BuyIAPTask receives the store events.
			Singleton<IAPProxy>.Instance.OnPurchaseProductEvent = new IAPProxy.OnPurchaseProductDelegate(this.OnPurchaseProductCallback);
			Singleton<IAPProxy>.Instance.OnPendingConfirmTransactionEvent = new IAPProxy.OnPendingConfirmTransactionDelegate(this.OnPendingConfirmTransactionCallback);
		}
		public override void BeginTask()
		{
			if (this._package.IsPurchase)
			{
				Singleton<IAPProxy>.Instance.LaunchPurchase(this._package.ID);
			}
			else
			{
				// Packages that are not store purchases skip the store and send a request carrying
				// only the OS and package ID.
				this._request = new Game.Docs.Shared.BuyIAPRequest(GameConstants.MyOS, this._package.ID);
				this._launchCommand = true;
			}
		}
		public override void UpdateTask(float fElapsed)
		{
			if (this._launchCommand)
			{
				// Cleared before scheduling, so each raised flag schedules the command exactly
				// once.
				this._launchCommand = false;
				var networkMessage = CommandBuilder.BuildCommandBuyIAP(this._request);
				Singleton<NetworkScheduler>.Instance.ScheduleMessage(networkMessage, new NetworkScheduler.MessageResponseHandler(this.OnRequestBuyIAPResponse), -1f);
			}
		}
		public override void EndTask(bool bSave = true)
		{
			base.EndTask(bSave);
		}
		private void OnPurchaseProductCallback(IAPProxy.PurchaseResult result, ProductData productData, PurchaseInfo purchaseInfo)
		{
			switch (result)
			{
			// Success only logs; this callback does not raise _launchCommand for it.
			case IAPProxy.PurchaseResult.Success:
				global::UnityEngine.Debug.Log("Purchase success");
				break;
			// An item already owned is sent to the server with its purchase data as if newly
			// bought, reusing an existing request when there is one and only refreshing its
			// purchase ID and token.
			case IAPProxy.PurchaseResult.ItemAlreadyOwned:
				if (purchaseInfo != null)
				{
					this._pendingConfirmPurchaseInfo = purchaseInfo;
					this._launchCommand = true;
					if (this._request == null)
					{
						this._request = new Game.Docs.Shared.BuyIAPRequest(GameConstants.MyOS, productData.Key, purchaseInfo.PurchaseId, purchaseInfo.PurchaseToken, purchaseInfo.JsonResponse, purchaseInfo.Signature);
					}
					else
					{
						this._request.PurchaseId = purchaseInfo.PurchaseId;
						this._request.PurchaseToken = purchaseInfo.PurchaseToken;
					}
				}
				else
				{
					global::UnityEngine.Debug.Log("Purchase item already owned but i don't have the references");
					this._result.ResultCode = NetworkConstantsZoo.k_Result_IAPFailed;
				}
				break;
			default:
				this._result.ResultCode = NetworkConstantsZoo.k_Result_IAPFailed;
				break;
			}
			// k_Result_IAPFailed marks a failed store step; the task ends here without contacting the server.
			if (this._result.ResultCode == NetworkConstantsZoo.k_Result_IAPFailed)
			{
				this._result.IsOK = false;
				this._bIsFinished = true;
			}
		}
		/// <summary>
		/// Success builds a full request from the store's receipt data and raises the launch flag;
		/// failure finishes the task with a fresh failed result and no server call.
		/// </summary>
		private void OnPendingConfirmTransactionCallback(bool success, ProductData productData, PurchaseInfo purchaseInfo)
		{
			this._pendingConfirmPurchaseInfo = purchaseInfo;
			if (success)
			{
				this._launchCommand = true;
				this._request = new Game.Docs.Shared.BuyIAPRequest(GameConstants.MyOS, productData.Key, purchaseInfo.PurchaseId, purchaseInfo.PurchaseToken, purchaseInfo.JsonResponse, purchaseInfo.Signature);
				return;
			}
			this._bIsFinished = true;
			this._result = new BuyIAPTaskResult
			{
				IsOK = false,
				NewServerUserState = null
			};
		}
		private void OnRequestBuyIAPResponse(NetworkMessage message)
		{
			base.OnMessageResponse(message);
			this._bIsFinished = true;
			if (message.State == NetworkMessage.MessageState.HasResponse)
			{
				// Result 0 builds a new BuyIAPTaskResult; result 27 runs the same board updates
				// but leaves _result as it was. Any other value only finishes the task.
				if (message.JSONResponse["Result"].Value<int>() == 0)
				{
					bool isOK = false;
					try
					{
						string buyIAPResponseJson = message.JSONResponse["BuyIAPResponse"].Value<string>();
						Game.Docs.Shared.BuyIAPResponse buyIAPResponse = CommandBuilder.Deserialize<Game.Docs.Shared.BuyIAPResponse>(buyIAPResponseJson, null);
						// isOK turns true once the response parses; if a later step throws, the
						// catch discards it and _result is not replaced.
						isOK = true;
						string animalInstancesJson = message.JSONResponse["AnimalInstance"].Value<string>();
						List<Game.Docs.Shared.AnimalInstance> rewardedAnimals = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Game.Docs.Shared.AnimalInstance>>(animalInstancesJson, CommandProcessorZoo.GetSerializationSettings(new KnownTypesBinder()));
						if (rewardedAnimals != null)
						{
							this.StoreAnimalsInInventory(rewardedAnimals);
						}
						this._result = new BuyIAPTaskResult
						{
							NewServerUserState = buyIAPResponse.NewServerUserState,
							NewAnimalsRewarded = rewardedAnimals,
							IsOK = isOK
						};
						if (this._pendingConfirmPurchaseInfo != null)
						{
							Singleton<IAPProxy>.Instance.LaunchConfirmPurchase(this._pendingConfirmPurchaseInfo);
						}
						this.UpdateBoardInformation(buyIAPResponse.NewServerUserState, buyIAPResponse.PurchaseInformation);
					}
					catch (Exception)
					{
					}
				}
				else if (message.JSONResponse["Result"].Value<int>() == 27)
				{
					try
					{
						string buyIAPResponseJson = message.JSONResponse["BuyIAPResponse"].Value<string>();
						Game.Docs.Shared.BuyIAPResponse buyIAPResponse = CommandBuilder.Deserialize<Game.Docs.Shared.BuyIAPResponse>(buyIAPResponseJson, null);
						// Here the confirm runs before the animal list is parsed, so it still
						// happens if that parsing throws.
						if (this._pendingConfirmPurchaseInfo != null)
						{
							Singleton<IAPProxy>.Instance.LaunchConfirmPurchase(this._pendingConfirmPurchaseInfo);
						}
						string animalInstancesJson = message.JSONResponse["AnimalInstance"].Value<string>();
						List<Game.Docs.Shared.AnimalInstance> rewardedAnimals = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Game.Docs.Shared.AnimalInstance>>(animalInstancesJson, CommandProcessorZoo.GetSerializationSettings(new KnownTypesBinder()));
						if (rewardedAnimals != null)
						{
							this.StoreAnimalsInInventory(rewardedAnimals);
						}
						this.UpdateBoardInformation(buyIAPResponse.NewServerUserState, buyIAPResponse.PurchaseInformation);
					}
					catch (Exception)
					{
					}
				}
			}
		}
		private void StoreAnimalsInInventory(List<Game.Docs.Shared.AnimalInstance> animals)
		{
			for (int i = 0; i < animals.Count; i++)
			{
				Singleton<BoardBehaviour>.Instance.ZooBoard.ZooInventory.AddInstancePublic(animals[i]);
			}
		}
		private void UpdateBoardInformation(Game.Docs.Shared.ServerUserState NewServerUserState, Game.Docs.Shared.PurchaseInfoDoc purchaseInformation)
		{
			// Without purchase information the server user state is not applied either, since both
			// updates sit behind this check.
			if (purchaseInformation == null)
			{
				return;
			}
			if (Singleton<BoardBehaviour>.Instance != null && Singleton<BoardBehaviour>.Instance.User != null)
			{
				Singleton<BoardBehaviour>.Instance.User.PurchaseInformation = purchaseInformation;
				Singleton<BoardBehaviour>.Instance.ApplyNewServerUserState(NewServerUserState);
			}
		}
		protected override Type GetResultType()
		{
			return typeof(BuyIAPTaskResult);
		}
	}
}
