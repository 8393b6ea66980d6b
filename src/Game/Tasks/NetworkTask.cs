/*
 * Base for tasks that talk to the server, with empty begin and update steps and a shared reply
 * handler. The handler copies the reply's Result code into _result and shows the maintenance popup
 * when the server reports it is down. When no reply arrived, it asks the network scheduler to
 * retry.
 */
using Framework.Network;
using Newtonsoft.Json.Linq;
using Framework.Utils;
using Game.Screens;
using Framework.Utils.Tasks;
using Framework.Utils.Patterns;

namespace Game.Tasks
{
    public abstract class NetworkTask : ITask
    {      
        public NetworkTask()
        {
        }

        /// <summary>
        /// The task's name, as its log lines are tagged.
        /// </summary>
        protected string Name
        {
            get { return GetType().Name; }
        }

        public override void BeginTask()
        {
        }

        public override void UpdateTask(float fElapsed)
        {
        }

        public override void EndTask(bool bSave = true)
        {
            base.EndTask(bSave);
        }

        protected virtual void OnMessageResponse(Framework.Network.NetworkMessage message)
        {
            // Expired requests, cheat-locked boards and repeated request ids are recognised but
            // trigger nothing here.
            if (message.State == Framework.Network.NetworkMessage.MessageState.HasResponse)
            {
                // _result must already hold an object, since its ResultCode is written directly.
                _result.ResultCode = message.JSONResponse["Result"].Value<int>();

                if (_result.ResultCode == (int)Framework.Network.Terminals.ECommandResult.RequestExpired)
                {
                }
                else if (_result.ResultCode == (int)Framework.Network.Terminals.ECommandResult.LockedBoardForCheat)
                {
                }
                else if (_result.ResultCode == (int)Framework.Network.Terminals.ECommandResult.RepeatedRID)
                {
                }
                else if (_result.ResultCode == (int)Framework.Network.Terminals.ECommandResult.ServerDown)
                {
                    Game.Screens.ScreenControllerServerPopupMaintenance.Show();
                }
            }
            else
                Singleton<NetworkScheduler>.Instance.Retry();
        }
    }
}
