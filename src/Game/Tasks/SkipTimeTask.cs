/*
 * Spends premium coins to skip waiting time for an archetype instance and applies the server's
 * answer. BeginTask sends the instance, the archetype id, the skip parameter and the expected
 * cost. On an Ok result, the response handler reads the instance guid, the parameter, the cost
 * spent and two dates. It then adds the returned zoo stats differential to the board, fills a
 * SkipTimeTaskResult and records the spend for analytics.
 */
using System;
using Game.Docs.Shared;
using Game.Network;
using Framework.Network;
using Framework.Utils.Tasks;
using Newtonsoft.Json.Linq;
using Framework.Utils.Patterns;

namespace Game.Tasks
{
    public class SkipTimeTaskResult : TaskResult
    {
        public string StrInstanceGuid;

        public string StrSkipTimeParam;

        /// <summary>
        /// Taken from the server's SkipTimeCostSpent field rather than from the cost the task sent.
        /// </summary>
        public int SkipTimeCost;

        /// <summary>
        /// Deserialized from the response's SkipTimeDate field.
        /// </summary>
        public DateTime Now;

        public DateTime ExpireTime;
    }

    public class SkipTimeTask : ZooTask
    {
        /// <summary>
        /// May be null; the command is then still sent, but no analytics event is recorded.
        /// </summary>
        private ArchetypeInstance _archetypeInstance = null;
        private string _archetypeID;
        private NetworkConstantsZoo.eSkipTimeParam _skipParam;
        private int _iSkipTimeCost = -1;

        public SkipTimeTask(ArchetypeInstance archetypeInstance, string archetypeID, NetworkConstantsZoo.eSkipTimeParam skipParam, int iSkipTimeCost) : base()
        {
            _archetypeInstance = archetypeInstance;
            _archetypeID = archetypeID;
            _skipParam = skipParam;
            _iSkipTimeCost = iSkipTimeCost;
        }

        public override void BeginTask()
        {
            var message = CommandBuilder.BuildCommandSkipTime(_archetypeInstance, _archetypeID, _skipParam, _iSkipTimeCost);

            Singleton<NetworkScheduler>.Instance.ScheduleMessage(message, OnRequestSkipTimeResponse);
        }

        public override void UpdateTask(float fElapsed)
        {
        }

        public override void EndTask(bool bSave = true)
        {
            base.EndTask(bSave);
        }

        private void OnRequestSkipTimeResponse(NetworkMessage message)
        {
            base.OnMessageResponse( message );
            _bIsFinished = true;

            if( message.State == NetworkMessage.MessageState.HasResponse )
            {
                if( (int)ProcesingExceptionReason.Reason.Ok == message.JSONResponse[ "Result" ].Value<int>() )
                {
                    // Every step that parses or applies the response sits in the try block, and
                    // any exception is swallowed. If parsing fails before the result is built,
                    // _result keeps whatever base.OnMessageResponse left.
                    bool bOK = false;
                    try {
                        string  strInstanceGuid = message.JSONResponse[ "ArchetypeInstance" ].Value< string >() ;
                        string  strParam = message.JSONResponse[ "SkipTimeCostParam" ].Value< string >() ;
                        int     skipCost = message.JSONResponse[ "SkipTimeCostSpent" ].Value< int >() ;
                        DateTime skipDate = CommandBuilder.Deserialize<DateTime>(message.JSONResponse["SkipTimeDate"].Value<string>());
                        DateTime expirationDate = CommandBuilder.Deserialize<DateTime>(message.JSONResponse["ExpirationDate"].Value<string>());

                        var zooStatsJson = message.JSONResponse["ZooStats"].Value<string>();
                        var zooStats = Newtonsoft.Json.JsonConvert.DeserializeObject<ZooStats>(zooStatsJson, CommandProcessorZoo.GetSerializationSettings(new Framework.IO.DocumentService.KnownTypesBinder()));
                        			
                        // Stats are applied before the result is built, so an exception after this
                        // point leaves the board updated. An exception raised by the analytics
                        // calls further down leaves a result with IsOK true in place.
                        Singleton<BoardBehaviour>.Instance.ZooBoard.ZooStats.AddDifferential( zooStats );
                        Singleton<BoardBehaviour>.Instance.ClearStatChanges();
                        Singleton<BoardBehaviour>.Instance.MissionManager.UpdateMissions(false);
                      
                        bOK = true ;
            _result = new SkipTimeTaskResult()
                        {
                            IsOK = bOK,
                            StrInstanceGuid = strInstanceGuid,
                            StrSkipTimeParam = strParam,
                            SkipTimeCost = skipCost,
                            Now = skipDate,
              ExpireTime = expirationDate
                        };

                        if( bOK )
                        {
                            // The spend is reported as premium coins only; for example, a
                            // SkipTimeCostSpent of 5 becomes a Currency with PremiumCoins 5.
                            Currency skipSpentCost = new Currency()
                            {
                                PremiumCoins = skipCost
                            };

                            if (_archetypeInstance != null)
                            {
                                // Instances with an archetype id are reported through the overload
                                // that takes the instance; others are reported by their runtime
                                // type name.
                                if(!string.IsNullOrEmpty(_archetypeInstance.ArchetypeID))
                                {
                                    GameAppStatsProxy.AddSinkActionResource(GameAppStatsProxy.Action.SkipTime, _archetypeInstance, skipSpentCost);    
                                }
                                else            
                                    GameAppStatsProxy.AddSinkActionResource(GameAppStatsProxy.Action.SkipTime, _archetypeInstance.GetType().ToString() , skipSpentCost);
                            }
                        }
                    }
                    catch(Exception)
                    {
                    }
                }
            }
            else
            {

            }
        }

        protected override Type GetResultType()
        {
            return typeof ( SkipTimeTaskResult );
        }

    }
}
