/*
 * Asks the server to deploy a building instance and, on success, marks it operative and syncs the
 * player's state. The constructor flags the instance as PendingDeploy and EndTask clears that
 * flag, so it stays set for the task's lifetime. For a CommandOK reply, the response handler
 * parses the instance string, user state and stat changes inside one try block. Any exception
 * there abandons the rest of the block silently and leaves the building's construction state
 * unchanged.
 */
using System;
using Framework.IO.DocumentService;
using Framework.Network;
using Framework.Utils.Patterns;
using Game.Docs.Shared;
using Game.Network;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Game.Tasks
{
    public class DeployBuildingTaskResult : Framework.Utils.Tasks.TaskResult
    {
        public String StrInstanceGuid;
        public ServerUserState NewServerUserState;
    }


    public class DeployBuildingTask : ZooTask
    {
        /// <summary>
        /// Must be non-null, because the constructor sets a flag on it straight away.
        /// </summary>
        private BuildingInstance _buildingInstance;

        public DeployBuildingTask(BuildingInstance archetypeInstance)
        {
            _buildingInstance = archetypeInstance;
            _buildingInstance.PendingDeploy = true;
        }
        
        public override void BeginTask()
        {
            Framework.Utils.Patterns.Singleton<NetworkScheduler>.Instance.ScheduleMessage(CommandBuilder.BuildCommandDeployBuilding(_buildingInstance), OnRequestDeployBuildingResponse);
        }
        
        public override void UpdateTask(float fElapsed)
        {
        }
        
        public override void EndTask(bool bSave = true)
        {
            base.EndTask(bSave);

            // The flag is cleared after the base EndTask runs, whether or not the deploy
            // succeeded.
            _buildingInstance.PendingDeploy = false;
        }
        
        void OnRequestDeployBuildingResponse(Framework.Network.NetworkMessage message)
        {
            base.OnMessageResponse(message);
            _bIsFinished = true;
            
            if (message.State == NetworkMessage.MessageState.HasResponse)
            {
                int Result = message.JSONResponse["Result"].Value<int>();
                if (Result == (int)CommandResult.CommandOK)
                {
                    bool bHasValidResult = false;
                    
                    try
                    {
                        // The ArchetypeInstance value is kept as a raw string and passed through
                        // unparsed as StrInstanceGuid.
                        string data = message.JSONResponse["ArchetypeInstance"].Value<string>();

                        string serverUserStateData = message.JSONResponse["ServerUserState"].Value<string>();
                        ServerUserState newServerUserState = CommandBuilder.Deserialize<ServerUserState>(serverUserStateData, null);

                        string statsDataJson = message.JSONResponse["ZooStats"].Value<string>();
                        ZooStats differentialZooStats = JsonConvert.DeserializeObject<ZooStats>(statsDataJson, 
                                                                          CommandProcessorZoo.GetSerializationSettings(new Framework.IO.DocumentService.KnownTypesBinder()));
                        Singleton<BoardBehaviour>.Instance.ZooBoard.ZooStats.AddDifferential(differentialZooStats);
                        Singleton<BoardBehaviour>.Instance.ClearStatChanges();

                        // Reached only when every read and merge above completed without throwing,
                        // so from here the result is marked OK.
                        bHasValidResult = true;
                        
                        _result = new DeployBuildingTaskResult
                        {
                            IsOK = bHasValidResult,
                            StrInstanceGuid = data,
                            NewServerUserState = newServerUserState
                        };
                        
                        if(bHasValidResult)
                        {
                            if(_buildingInstance != null)
                            {
                                _buildingInstance.ConstructionState = BuildingInstance.eConstructionState.Operative;
                            }
                            
                            // Apply ServerUserState of the response back to the gamedoc.
                            Singleton<BoardBehaviour>.Instance.ApplyNewServerUserState(newServerUserState);
                            // Reports the deploy as a resource sink, passing the building and the
                            // server state's currency minus the user's current currency.
                            GameAppStatsProxy.AddSinkActionResource(GameAppStatsProxy.Action.DeployBuilding, _buildingInstance, newServerUserState.UserCurrency - Singleton<BoardBehaviour>.Instance.User.Currency);
                            // IsBuilding is cleared on the GameUser document fetched from the
                            // document service, not on the board's user object.
                            GameUser user = Singleton<DocumentService>.Instance.GetDocument<GameUser>("GameUser");
                            user.IsBuilding = false;
                        }
                    } catch(System.Exception)
                    {
                    }
                }
            }
        }

        protected override System.Type GetResultType()
        {
            return typeof(DeployBuildingTaskResult);
        }
    }
}
