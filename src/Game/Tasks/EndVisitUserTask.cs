/*
 * Sends the end-visit command, which takes no arguments, and collects the returned visit
 * information. The overridden OnMessageResponse lets the base handler run first. On a success code
 * it applies the returned zoo stat changes to the board, updates missions, stores the parsed
 * VisitInfo on the existing EndVisitUserTaskResult and counts a friend visit in the app
 * statistics.
 */
using Framework.Network;
using Framework.Utils.Patterns;
using Framework.Utils.Tasks;
using Game.Docs.Shared;
using Game.Network;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;


namespace Game.Tasks
{
    /// <summary>
    /// Holds the VisitInfo parsed from the reply. It stays unset unless the command succeeded.
    /// </summary>
    public class EndVisitUserTaskResult : TaskResult
    {
        public VisitInfo VisitInfo
        {
            get
            {
                return _visitInfo;
            }
            set
            {
                _visitInfo = value;
            }
        }

        VisitInfo _visitInfo;
    }

    public class EndVisitUserTask : NetworkTask
    {
        public EndVisitUserTask() { }

        #region ITask

        public override void BeginTask()
        {
            NetworkScheduler.Instance.ScheduleMessage(CommandBuilder.BuildCommandEndVisit(), OnMessageResponse);
        }

        public override void UpdateTask(float fElapsed)
        {
        }

        public override void EndTask(bool bSave = true)
        {

            base.EndTask(bSave);
        }
        #endregion
        #region Handlers

        /// <summary>
        /// _bIsFinished is set right after the base handler, so the task ends even when there is no
        /// response or a failure code. In those cases _result is not touched here.
        /// </summary>
        protected override void OnMessageResponse(NetworkMessage message)
        {
            base.OnMessageResponse(message);
            _bIsFinished = true;
            if (message.State == NetworkMessage.MessageState.HasResponse)
            {

                if (_result.ResultCode == (int)ServerCommadResults.COMMAND_SUCCESFULL)
                {
                    // The as-cast yields null if _result is not an EndVisitUserTaskResult, the
                    // type GetResultType reports, and the VisitInfo assignment below would then
                    // throw.
                    EndVisitUserTaskResult result = this._result as EndVisitUserTaskResult;


                    string visitInfo = message.JSONResponse["VisitInfo"].ToString();
                    
                    string sZooStats = message.JSONResponse["ZooStats"].ToString();
                    ZooStats receivedZooStats = JsonConvert.DeserializeObject<ZooStats>(sZooStats, CommandProcessorZoo.GetSerializationSettings(new Framework.IO.DocumentService.KnownTypesBinder()));

                    Singleton<BoardBehaviour>.Instance.ZooBoard.ZooStats.AddDifferential(receivedZooStats);
                    Singleton<BoardBehaviour>.Instance.ClearStatChanges();
                    Singleton<BoardBehaviour>.Instance.MissionManager.UpdateMissions(false);
                    // VisitInfo is parsed only after the stats have been applied, so a bad
                    // VisitInfo payload still leaves the board stats changed.
                    result.VisitInfo = CommandBuilder.Deserialize<Game.Docs.Shared.VisitInfo>(visitInfo);

                    _result = result;
                    _result.IsOK = true;

                    if (_result.IsOK)
                        GameAppStatsProxy.AddVisitFriend();
                }
                else
                {
                    //COMMAND FAILED
                }
            }
            else
            {
                //COMMAND FAILED
            }

        }
        #endregion
        #region Properties

        protected override Type GetResultType()
        {
            return typeof(EndVisitUserTaskResult);
        }
        #endregion
    }

}
