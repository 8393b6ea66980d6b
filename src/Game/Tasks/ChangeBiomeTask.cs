/*
 * Asks the server to switch the zoo's biome and reports the outcome through a
 * ChangeBiomeTaskResult. Unlike the ZooTask-based tasks, it derives from NetworkTask and touches
 * no board stats or missions. OnChangeBiomeResponse assigns a result on every path, so callers can
 * always branch on IsOK and ResultCode.
 */
using Framework.Network;
using Framework.Utils.Logging;
using Framework.Utils.Patterns;
using Framework.Utils.Tasks;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System;
using Game.Docs.Shared.Archetypes;
using Game.Docs.Shared;
using Game.Network;

namespace Game.Tasks
{
    public class ChangeBiomeTaskResult : TaskResult
    {
        /// <summary>
        /// ResultCode values the biome screen tells apart.
        /// </summary>
        public static class ResultCodeType
        {
            /// <summary>
            /// Mirrors the network constant for not enough premium coins. A failed result carrying
            /// this ResultCode means the user could not pay for the change.
            /// </summary>
            public const int UserHasNoMoneyError = Game.Network.NetworkConstantsZoo.k_Result_NotEnoughPremiumCoins;
        }

        /// <summary>
        /// Set only on success. The new user state is returned to the caller, not applied by this
        /// task.
        /// </summary>
        public ServerUserState NewServerUserState = null;
    }

    public class ChangeBiomeTask : NetworkTask
    {
        private BiomaType _bioma;

        public ChangeBiomeTask(BiomaType biomaType)
        {
            _bioma = biomaType;
        }

        public override void BeginTask()
        {
            Singleton<NetworkScheduler>.Instance.ScheduleMessage(CommandBuilder.BuildCommandChangeBiome(_bioma), OnChangeBiomeResponse);
        }

        public override void UpdateTask(float fElapsed)
        {}

        private void OnChangeBiomeResponse(NetworkMessage message)
        {
            base.OnMessageResponse(message);
            _bIsFinished = true;
            if (message.State == NetworkMessage.MessageState.HasResponse)
            {
                int result = message.JSONResponse["Result"].Value<int>();
                if (result == 0) // OK
                {
                    try
                    {
                        string sServerUserState = message.JSONResponse["ServerUserState"].Value<string>();
                        ServerUserState newServerUserState = CommandBuilder.Deserialize<ServerUserState>(sServerUserState);
 
                        _result = new ChangeBiomeTaskResult { NewServerUserState = newServerUserState, IsOK = true, ResultCode = result };
                    }
                    catch (Exception e)
                    {
                        Log.Error(Name, "Response error", e);
                        // A parse failure after a code of 0 still yields IsOK false with
                        // ResultCode 0, so ResultCode alone does not mean success.
                        _result = new ChangeBiomeTaskResult { IsOK = false, ResultCode = result };
                    }
                }
                else
                {
                    Log.Error(Name, string.Format("[SERVER {0}] Request response failed. Error Code: {1}", ApplicationVersion.Instance.GetEnvironment().ServerVersion.ToString(), result));
                    _result = new ChangeBiomeTaskResult { IsOK = false, ResultCode = result };
                }
            }
            else
            {
                Log.Info(Name, "Request timed out");
                // A timeout is reported with ResultCode -1 and IsOK false.
                _result = new ChangeBiomeTaskResult { IsOK = false, ResultCode = -1 };
            }
        }

        protected override Type GetResultType()
        {
            return typeof(ChangeBiomeTaskResult);
        }
    }
}
