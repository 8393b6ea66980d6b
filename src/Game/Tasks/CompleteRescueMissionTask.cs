/*
 * Completes the board's current rescue mission on the server, optionally paying a skip cost, and
 * applies the outcome locally. BeginTask sends the rescue team's id along with the cost.
 * OnRequestUpdate handles the reply and marks the task finished. On a zero result code it updates
 * currency and inventory when those keys are present, merges stat changes, and detaches the
 * mission from the team and the board. GetResultType reports CompleteRescueMissionResult, which is
 * the type the handler casts _result to before filling it in.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using Framework.Utils.Tasks;
using Framework.Network;
using Game.Docs.Shared;
using Framework.IO.DocumentService;
using Framework.Utils.Patterns;
using Game.Screens;
using Framework.GUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Game.Network;

namespace Game.Tasks
{
    /// <summary>
    /// Carries what the completion granted. Either field stays null when the reply lacked its key.
    /// </summary>
    public class CompleteRescueMissionResult : Framework.Utils.Tasks.TaskResult
    {
        public Currency finalUserCurrency;
        public AnimalInstance animalReward;
    }

    public class CompleteRescueMissionTask : ZooTask
    {
        /// <summary>
        /// Amount sent to the server with the completion command; it is zero unless the constructor
        /// is given a value.
        /// </summary>
        private int _skipCost;

        public CompleteRescueMissionTask(int skipCost = 0)
        {
            this._skipCost = skipCost;
        }

        override public void BeginTask()
        {
            // The team id is read when the task begins, not when it is constructed, so it reflects
            // the board at send time.
            string teamId = Singleton<BoardBehaviour>.Instance.ZooBoard.RescueTeam.Id.ToString();

            Framework.Utils.Patterns.Singleton<NetworkScheduler>.Instance.ScheduleMessage(CommandBuilder.BuildCommandCompleteRescueMission(teamId, _skipCost), OnRequestUpdate, -1f);
        }

        public override void UpdateTask(float fElapsed) {}

        public override void EndTask(bool bSave = true)
        {
            base.EndTask(bSave);
        }

        protected override System.Type GetResultType()
        {
            return typeof(CompleteRescueMissionResult);
        }

        protected void OnRequestUpdate(Framework.Network.NetworkMessage message)
        {
            base.OnMessageResponse(message);
            _bIsFinished = true;
            
            if(message.State == NetworkMessage.MessageState.HasResponse)
            {
                // This check reads _result, so it relies on the base handler having already run on
                // this message.
                if (_result.ResultCode == 0)
                {
                    JToken jsonToken;
                    Currency finalCurrency = null;
                    AnimalInstance animalReward = null;
                    ZooBoard zooBoard = Singleton<BoardBehaviour>.Instance.ZooBoard;

                    // Currency and AnimalInstance are optional. TryGetValue lets either be absent,
                    // which leaves the user's currency or the inventory untouched and the matching
                    // result field null.
                    if (message.JSONResponse.TryGetValue("Currency", out jsonToken))
                    {
                        string currencyStr = jsonToken.Value<string>();
                        finalCurrency = JsonConvert.DeserializeObject<Currency>(currencyStr, 
                                                                                CommandProcessorZoo.GetSerializationSettings(new Framework.IO.DocumentService.KnownTypesBinder()));
                        Singleton<BoardBehaviour>.Instance.User.Currency = finalCurrency;
                    }

                    if (message.JSONResponse.TryGetValue("AnimalInstance", out jsonToken))
                    {
                        string animalRewardStr = jsonToken.Value<string>();
                        animalReward = JsonConvert.DeserializeObject<AnimalInstance>(animalRewardStr, 
                                                                               CommandProcessorZoo.GetSerializationSettings(new Framework.IO.DocumentService.KnownTypesBinder()));
                        zooBoard.ZooInventory.AddInstancePublic(animalReward);
                    }

                    // Unlike the two optional keys, ZooStats is read unconditionally before it is
                    // merged into the board's stats.
                    string statsDataJson = message.JSONResponse["ZooStats"].Value<string>();
                    ZooStats differentialZooStats = JsonConvert.DeserializeObject<ZooStats>(statsDataJson, 
                                                                      CommandProcessorZoo.GetSerializationSettings(new Framework.IO.DocumentService.KnownTypesBinder()));
                    Singleton<BoardBehaviour>.Instance.ZooBoard.ZooStats.AddDifferential(differentialZooStats);
                    Singleton<BoardBehaviour>.Instance.ClearStatChanges();

                    Singleton<BoardBehaviour>.Instance.MissionManager.UpdateMissions();
                    
                    zooBoard.RescueTeam.CurrentMissionId= string.Empty;
                    // Order matters here. The mission's id is read from CurrentRescueMission to
                    // remove it from Instances before that reference is set to null.
                    zooBoard.Instances.Remove(zooBoard.CurrentRescueMission.Id);
                    zooBoard.CurrentRescueMission = null;
                    
                    // The 'as' cast yields null if _result is of another type, so GetResultType
                    // must keep returning CompleteRescueMissionResult.
                    CompleteRescueMissionResult result = _result as CompleteRescueMissionResult;
                    result.IsOK = true;
                    result.finalUserCurrency = finalCurrency;
                    result.animalReward = animalReward;
                }
            }

        }
    }
}
