/*
 * Downloads another user's zoo board by user id. BeginTask schedules the friend-board command. On
 * success, OnMessageResponse parses the Board JSON into a ZooBoard and stores it with the
 * requested id. CONTENT_NOT_FOUND marks the result failed; other codes and missing responses are
 * not handled here.
 */
using Framework.Network;
using Framework.Utils.Patterns;
using Framework.Utils.Tasks;
using Game.Docs.Shared;
using Game.Network;
using Newtonsoft.Json.Linq;
using System;

namespace Game.Tasks
{
    public class GetForeignerBoardTaskResult : TaskResult
    {
        /// <summary>
        /// Both fields are filled only on success.
        /// </summary>
        public ZooBoard Board;
        public Guid ForeignerGuid;
    }

    public class GetForeignerBoardTask : NetworkTask
    {
        public GetForeignerBoardTask(Guid userId)
        {
            _userId = userId;
        }

        #region ITask

        public override void BeginTask()
        {
            NetworkScheduler.Instance.ScheduleMessage(CommandBuilder.BuildCommandGetFriendBoard(_userId), OnMessageResponse);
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
        protected override void OnMessageResponse(NetworkMessage message)
        {
            base.OnMessageResponse(message);
            _bIsFinished = true;
            if (message.State == NetworkMessage.MessageState.HasResponse)
            {

                if (_result.ResultCode == (int)ServerCommadResults.COMMAND_SUCCESFULL)
                {
                    GetForeignerBoardTaskResult result = this._result as GetForeignerBoardTaskResult;

                    // The Board token is turned back into JSON text with ToString and then parsed
                    // with CommandBuilder.Deserialize.
                    string board = message.JSONResponse["Board"].ToString();
                    result.Board = CommandBuilder.Deserialize<Game.Docs.Shared.ZooBoard>(board);
                    // The guid comes from the constructor, not from the reply, so the caller can
                    // match the board to the user it asked for.
                    result.ForeignerGuid = _userId;
                    _result = result;
                    _result.IsOK = true;
                }
                else if (_result.ResultCode == (int)ServerCommadResults.CONTENT_NOT_FOUND)
                {
                    _result.IsOK = false;
                }
            }
        }
        #endregion

        #region Properties

        protected override Type GetResultType()
        {
            return typeof(GetForeignerBoardTaskResult);
        }
        #endregion

        #region Fields
        Guid _userId;
        #endregion

    }

}
