/*
 * Asks the server to refresh the headquarters with the given instance id and records when its
 * offers were last reset. On a response with ResultCode 0, OnUpdateHeadquarters parses LastReset
 * and copies it, together with the NeedsReset flag, into the existing UpdateHeadquartersResult. It
 * also writes the time to the board's headquarters.
 */
using UnityEngine;
using Framework.Utils.Tasks;
using Game.Network;
using Game.Docs.Shared;
using System;
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace Game.Tasks{
	public class UpdateHeadquartersResult: Framework.Utils.Tasks.TaskResult{
		public DateTime lastReset;
		/// <summary>
		/// This comes from the server's NeedsReset flag; the task itself creates no offers.
		/// </summary>
		public bool createOffers;
	}
	
	public class UpdateHeadquartersTask : ZooTask {
		string _instanceID;
		
		public UpdateHeadquartersTask(string instanceID){
			_instanceID=instanceID;
		}
		
		/// <summary>
		/// Comienzo de todo
		/// </summary>
		public override void BeginTask()
		{
			Framework.Utils.Patterns.Singleton<Framework.Network.NetworkScheduler>.Instance.ScheduleMessage(CommandBuilder.BuildCommandUpdateHeadquarters(_instanceID), new Framework.Network.NetworkScheduler.MessageResponseHandler(OnUpdateHeadquarters), -1.0f);
		}

		public override void EndTask(bool bSave = true) {
			base.EndTask(bSave);
		}
		
		protected override System.Type GetResultType () {
			return typeof(UpdateHeadquartersResult);
		}

		void OnUpdateHeadquarters(Framework.Network.NetworkMessage message){
			_bIsFinished=true;
			if(message.State==Framework.Network.NetworkMessage.MessageState.HasResponse && _result.ResultCode == 0){
				//Recogemos el lastReset
				string lastResetString=message.JSONResponse["LastReset"].Value<string>();
				// The invariant culture makes the server's date text parse the same on any device
				// locale. An unparseable value throws here, after _bIsFinished is already set.
				DateTime lastReset=DateTime.Parse(lastResetString,System.Globalization.CultureInfo.InvariantCulture);
				//Create offers yes o no
				bool createOffers=message.JSONResponse["NeedsReset"].Value<bool>();
				
				HeadquartersInstance hqInstance=BoardBehaviour.Instance.ZooBoard.Headquarters;
				
				UpdateHeadquartersResult uhr=(this._result as UpdateHeadquartersResult);
				uhr.IsOK=true;
				uhr.lastReset=lastReset;
				uhr.createOffers=createOffers;
				
				hqInstance.LastOfferRefresh=lastReset;
			}
		}
	}
}
