/*
 * Asks the server to investigate one animal, passing its id and an array of flags for stats to
 * keep locked, and turns the reply into an InvestigateAnimalTaskResult. The response callback only
 * parses the reply. A zero result whose animal and user state deserialize becomes a successful
 * result, and any other outcome becomes a failed one. EndTask is where a successful result is
 * applied, replacing the user state and the animal's entry on the board.
 */
using System;
using Framework.Network;
using Game.Docs.Shared;
using Game.Screens;
using Framework.Utils.Patterns;
using Framework.Network.Terminals;
using Game.Network;
using Framework.IO.DocumentService;
using Framework.Utils;
using Game.Docs.Shared.Archetypes.Missions;
using Framework.Utils.Tasks;
using Game.Docs.Shared.Archetypes;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Framework.IO;
using UnityEngine;

namespace Game.Tasks
{
    public class InvestigateAnimalTask : ZooTask
    {
        /// <summary>
        /// Sent unchanged with the command; the array is the one the caller passed in.
        /// </summary>
        private bool[]					_statsLocked;
        private AnimalInstance			_selectedAnimal;

        public InvestigateAnimalTask( AnimalInstance selectedAnimal, bool[]	lockedStats)
        {
            _selectedAnimal = selectedAnimal;
            _statsLocked	= lockedStats;            
        }

        public override void BeginTask()
        {
            Singleton<NetworkScheduler>.Instance.ScheduleMessage(CommandBuilder.BuildCommandInvestigateAnimal(_selectedAnimal.Id.ToString(), _statsLocked), OnRequestInvestigateAnimalResponse);
        }

        public override void UpdateTask(float fElapsed)
        {

        }

        public override void EndTask(bool bSave = true)
        {
            // A successful result is applied only here, not in the response callback, so the board
            // changes when the task ends rather than when the reply arrives.
            InvestigateAnimalTaskResult	r = _result as InvestigateAnimalTaskResult;
            // The user state is applied first, then the board's AnimalInstances entry keyed by the
            // animal's Id is overwritten with the server's copy.
            if (r.IsOK)
            {
                //	Additional user back-end related updates
                Singleton<BoardBehaviour>.Instance.ApplyNewServerUserState(r.NewServerUserState);

                //	Update animal data
                Singleton<BoardBehaviour>.Instance.ZooBoard.AnimalInstances[r.AnimalInstance.Id] = r.AnimalInstance;
            }

            base.EndTask(bSave);
        }

        void OnRequestInvestigateAnimalResponse(NetworkMessage message)
        {
            OnMessageResponse(message);
            // The task is marked finished as soon as any reply arrives, successful or not.
            _bIsFinished = true;

            // Without a response this callback writes nothing to _result.
            if (message.State == NetworkMessage.MessageState.HasResponse)
            {							                
                int iResultCode = message.JSONResponse["Result"].Value<int>();
                if (iResultCode == 0)
                {
                    bool bDeserializeResult = false;
                    // Any exception while reading or deserializing the animal or the user state
                    // lands in the catch, which builds a failed result that keeps the server's
                    // result code.
                    try
                    {
                        string strAnimalInstance						= message.JSONResponse["AnimalInstance"].Value<string>();
                        AnimalInstance resultAnimalInstance				= JsonConvert.DeserializeObject<AnimalInstance>(strAnimalInstance, CommandProcessorZoo.GetSerializationSettings(new KnownTypesBinder()));
                        string strServerUserState						= message.JSONResponse["ServerUserState"].Value<string>();
                        ServerUserState resultsServerUserState			= CommandBuilder.Deserialize<ServerUserState>(strServerUserState);

                        // Reached only if both deserializations returned without throwing; a null
                        // animal is still a failure.
                        bDeserializeResult								= resultAnimalInstance != null;
                        _result											= new InvestigateAnimalTaskResult() { IsOK                = bDeserializeResult, 
                                                                                                              NewServerUserState    = resultsServerUserState,
                                                                                                              AnimalInstance        = resultAnimalInstance,
                                                                                                              ResultCode            = iResultCode
                                                                            };
                    }
                    catch
                    {
                        _result = new InvestigateAnimalTaskResult()           {   IsOK                = false,
                                                                                  AnimalInstance        = null,
                                                                                  ResultCode            = iResultCode
                                                                            };
                    }
                }
                else
                {
                    // Non-zero server codes also produce a failed result with no animal, so
                    // EndTask skips its board updates.
                    _result = new InvestigateAnimalTaskResult()           {   IsOK                = false,
                                                                              AnimalInstance        = null,
                                                                              ResultCode            = iResultCode
                                                                        };
                }
            }
            else
            {

            }


        }

        protected override Type GetResultType()
        {
            return typeof(InvestigateAnimalTaskResult);
        }
    }
}
