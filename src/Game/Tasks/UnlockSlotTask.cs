/*
 * Asks the server to unlock a slot and turns the reply into an UnlockSlotTaskResult. The slot is
 * identified by an archetype instance, an unlock kind and a slot number. BeginTask schedules the
 * command with OnRequestUnlockSlotResponse as its handler. The handler marks the task finished,
 * sets a failed default result, then replaces it according to the server's Result code. A
 * successful region-slot unlock also merges the returned ZooStats into the board and refreshes
 * missions.
 */
using UnityEngine;
using Game.Network;
using Game.Docs.Shared;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Game.Tasks
{
	public class UnlockSlotTaskResult : Framework.Utils.Tasks.TaskResult {
		public string StrInstanceGuid;
		public NetworkConstantsZoo.eUnlockSlotParam UnlockSlotParam;
		public int SlotNumber;
		/// <summary>
		/// A negative field marks which currency was short: PremiumCoins or Coins is -1 when the
		/// server reports too few of that kind. On success it holds the cost the server returned.
		/// </summary>
		public Currency Cost;
	}
	
	public class UnlockSlotTask : ZooTask {
		
		private ArchetypeInstance _archetypeInstance;
		private NetworkConstantsZoo.eUnlockSlotParam _unlockSlotParam;
		private int _iSlotNumber;
		
		public UnlockSlotTask(ArchetypeInstance archetypeInstance,
			NetworkConstantsZoo.eUnlockSlotParam unlockSlotParam, int iSlotNumber)
		{
			_archetypeInstance = archetypeInstance;
			_unlockSlotParam = unlockSlotParam;
			_iSlotNumber= iSlotNumber;
		}
		
		/// <summary>
		/// Comienzo de todo
		/// </summary>
		public override void BeginTask()
		{
			// A null instance is sent as the empty GUID string, the same value the results carry
			// for it.
			string strInstanceGuid = System.Guid.Empty.ToString();
			if (_archetypeInstance != null) {
				strInstanceGuid = _archetypeInstance.Id.ToString();
			}
			Framework.Utils.Patterns.Singleton<Framework.Network.NetworkScheduler>.Instance.ScheduleMessage(CommandBuilder.BuildCommandUnlockSlot(
				strInstanceGuid,
				_unlockSlotParam,
				_iSlotNumber
				), new Framework.Network.NetworkScheduler.MessageResponseHandler(OnRequestUnlockSlotResponse), -1.0f);
		}
		
		public override void UpdateTask(float fElapsed) {}
		
		public override void EndTask(bool bSave = true) {
			base.EndTask(bSave);
		}
		
		private void OnRequestUnlockSlotResponse(Framework.Network.NetworkMessage message)
		{
			base.OnMessageResponse(message);
			this._bIsFinished = true;
			
			// This default failed result has an empty Currency and no ResultCode set. It stays in
			// place when no response arrived, or when parsing the success reply throws before the
			// result below is built.
			this._result = new UnlockSlotTaskResult()
			{
				IsOK = false,
				StrInstanceGuid = _archetypeInstance == null ? System.Guid.Empty.ToString() : _archetypeInstance.Id.ToString(),
				UnlockSlotParam = _unlockSlotParam,
				SlotNumber = _iSlotNumber,
				Cost = new Currency()
			};
			
			if(message.State == Framework.Network.NetworkMessage.MessageState.HasResponse)
			{
				int iResult = message.JSONResponse["Result"].Value<int>();
				if(iResult == 0)
				{
					// Gestionamos la respuesta
					bool bIsOk = false;
					// Exceptions are swallowed, so a malformed success reply surfaces only as IsOK
					// false rather than as an error.
					try
					{
						string strCurrency = message.JSONResponse["Currency"].Value<string>();
						Currency cost = JsonConvert.DeserializeObject<Currency>(strCurrency, CommandProcessorZoo.GetSerializationSettings(new Framework.IO.DocumentService.KnownTypesBinder()));
						
						//Slot expansion has an impact on the ZooStats. We must update it.
						if(_unlockSlotParam == NetworkConstantsZoo.eUnlockSlotParam.UnlockRegionSlot){
							string strZooStats = message.JSONResponse["ZooStats"].Value<string>();
							ZooStats zooStats = JsonConvert.DeserializeObject<ZooStats>(strZooStats, CommandProcessorZoo.GetSerializationSettings(new Framework.IO.DocumentService.KnownTypesBinder()));
							// The stats arrive as a differential and are added to the local
							// totals. Pending stat changes are then cleared, and missions are
							// re-evaluated once the new totals are in place.
							Framework.Utils.Patterns.Singleton<BoardBehaviour>.Instance.ZooBoard.ZooStats.AddDifferential(zooStats);
							Framework.Utils.Patterns.Singleton<BoardBehaviour>.Instance.ClearStatChanges();
							
							Framework.Utils.Patterns.Singleton<BoardBehaviour>.Instance.MissionManager.UpdateMissions(false);
						}

						bIsOk = true;
						
						this._result = new UnlockSlotTaskResult()
						{
							IsOK = bIsOk,
							StrInstanceGuid = _archetypeInstance == null ? System.Guid.Empty.ToString() : _archetypeInstance.Id.ToString(),
							UnlockSlotParam = _unlockSlotParam,
							SlotNumber = _iSlotNumber,
							Cost = cost,
							ResultCode = iResult
						};
						
						// Añadimos estadistica
						if(bIsOk)
							GameAppStatsProxy.AddSinkActionResource(GameAppStatsProxy.Action.UnlockSlot, _archetypeInstance, cost);
					}
					catch(System.Exception)
					{
					}
				}
				else if(message.JSONResponse["Result"].Value<int>() == NetworkConstantsZoo.k_Result_NotEnoughPremiumCoins)
				{
					Currency cost = new Currency();
					cost.PremiumCoins = -1;
					
					this._result = new UnlockSlotTaskResult()
					{
						IsOK = false,
						StrInstanceGuid = _archetypeInstance == null ? System.Guid.Empty.ToString() : _archetypeInstance.Id.ToString(),
						UnlockSlotParam = _unlockSlotParam,
						SlotNumber = _iSlotNumber,
						Cost = cost,
						ResultCode = iResult
					};
				}
				else if(message.JSONResponse["Result"].Value<int>() == NetworkConstantsZoo.k_Result_NotEnoughCoins)
				{
					Currency cost = new Currency();
					cost.Coins = -1;
					
					this._result = new UnlockSlotTaskResult()
					{
						IsOK = false,
						StrInstanceGuid = _archetypeInstance == null ? System.Guid.Empty.ToString() : _archetypeInstance.Id.ToString(),
						UnlockSlotParam = _unlockSlotParam,
						SlotNumber = _iSlotNumber,
						Cost = cost,
						ResultCode = iResult
					};
				}
				else
				{
					// Any other code returns only that code and IsOK false, with no instance id,
					// slot or cost.
					this._result = new UnlockSlotTaskResult()
					{
						IsOK = false,
						ResultCode = iResult
					};
				}
			}
			else
			{
				// No hay respuesta
			}
		}

		protected override System.Type GetResultType()
		{
			return typeof(UnlockSlotTaskResult);
		}
	}
}
