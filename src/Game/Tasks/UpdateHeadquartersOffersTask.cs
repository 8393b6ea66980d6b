/*
 * Sends the headquarters offer list to the server. On a response with ResultCode 0, it stores the
 * same list on the board's headquarters and in the task result. The parameterless constructor
 * takes the id and offers from the current board headquarters at construction time; the other
 * constructor takes them from the caller.
 */
using UnityEngine;
using Framework.Utils.Tasks;
using System.Collections.Generic;
using Game.Network;
using Game.Docs.Shared;
using System;

namespace Game.Tasks{
	public class UpdateHeadquartersOffersTaskResult: Framework.Utils.Tasks.TaskResult{
		public List<HeadquartersOffer> offers;
	}
	
	public class UpdateHeadquartersOffersTask : ZooTask {
		
		string _instanceID;
		List<HeadquartersOffer> _offers;
		
		public UpdateHeadquartersOffersTask(string instanceID, List<HeadquartersOffer> offers){
			_instanceID=instanceID;
			_offers=offers;
		}
		
		public UpdateHeadquartersOffersTask(){
			_instanceID=BoardBehaviour.Instance.ZooBoard.Headquarters.Id.ToString();
			_offers=BoardBehaviour.Instance.ZooBoard.Headquarters.Offers;
		}
		
		/// <summary>
		/// Comienzo de todo
		/// </summary>
		public override void BeginTask()
		{
			Framework.Utils.Patterns.Singleton<Framework.Network.NetworkScheduler>.Instance.ScheduleMessage(CommandBuilder.BuildCommandUpdateHeadquartersOffers(
				_instanceID,
				_offers
				), new Framework.Network.NetworkScheduler.MessageResponseHandler(
													OnUpdateHeadquarters
												), -1.0f);
		}

		public override void EndTask(bool bSave = true) {
			base.EndTask(bSave);
		}
		
		protected override System.Type GetResultType()
		{
			return typeof(UpdateHeadquartersOffersTaskResult);
		}
		
		void OnUpdateHeadquarters(Framework.Network.NetworkMessage message){
			_bIsFinished=true;
			// The handler neither calls OnMessageResponse nor creates a result. It reads
			// ResultCode from the existing _result and fills that object in place, so the list
			// that was sent is what gets stored, not a list taken from the reply.
			if(message.State==Framework.Network.NetworkMessage.MessageState.HasResponse && _result.ResultCode == 0){
				UpdateHeadquartersOffersTaskResult result=(this._result as UpdateHeadquartersOffersTaskResult);
				result.IsOK=true;
				result.offers=_offers;
				
				HeadquartersInstance hqInstance=BoardBehaviour.Instance.ZooBoard.Headquarters;
				hqInstance.Offers=_offers;
			}
		}
	}
}
