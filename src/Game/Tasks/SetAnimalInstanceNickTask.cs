/*
 * Saves a new nickname for one animal instance on the server and, after success, copies it into
 * the board's animal list. BeginTask sends the Id and the Nick already held by the selected
 * instance. The response handler stores a result carrying that instance only on an Ok code.
 * EndTask then applies the nick to the board's entry with the same Id before calling the base
 * EndTask.
 */
using System;
using Game.Network;
using Game.Docs.Shared;
using Framework.Network;
using Newtonsoft.Json.Linq;
using Framework.Utils.Patterns;

namespace Game.Tasks
{
    public class SetAnimalInstanceNickTaskResult : Framework.Utils.Tasks.TaskResult
    {
        public AnimalInstance AnimalInstance;
    }

    public class SetAnimalInstanceNickTask : ZooTask
    {
        /// <summary>
        /// Its Nick is expected to hold the new name already when the task begins, since that is
        /// the value sent.
        /// </summary>
        private AnimalInstance _selectedAnimal;

        public SetAnimalInstanceNickTask( AnimalInstance selectedAnimal )
        {
            _selectedAnimal = selectedAnimal;
        }

        public override void BeginTask()
        {
            var message = CommandBuilder.BuildCommandSetAnimalInstanceNick( _selectedAnimal.Id.ToString(), _selectedAnimal.Nick );

            Singleton<NetworkScheduler>.Instance.ScheduleMessage( message, OnRequestSetAnimalInstanceNickResponse );
        }

        public override void UpdateTask( float fElapsed )
        {
        }

        public override void EndTask( bool bSave = true )
        {
            SetAnimalInstanceNickTaskResult setAnimalInstanceNickResult = _result as SetAnimalInstanceNickTaskResult;
            if (setAnimalInstanceNickResult.IsOK)
            {
                // Looks the animal up by Id in the board's AnimalInstances, so the board's own
                // entry is the one updated.
                Singleton<BoardBehaviour>.Instance.ZooBoard.AnimalInstances[setAnimalInstanceNickResult.AnimalInstance.Id].Nick = setAnimalInstanceNickResult.AnimalInstance.Nick;
            }

            base.EndTask( bSave );
        }

        private void OnRequestSetAnimalInstanceNickResponse( NetworkMessage message )
        {
            base.OnMessageResponse( message );
            _bIsFinished = true;

            if (message.State == NetworkMessage.MessageState.HasResponse)
            {
                int ret = message.JSONResponse["Result"].Value<int>();
                if (ret == (int) ProcesingExceptionReason.Reason.Ok)
                {
                    bool bIsOK = true;

                    _result = new SetAnimalInstanceNickTaskResult() { IsOK = bIsOK, AnimalInstance = _selectedAnimal };
                }
                else
                {
                    _result = new SetAnimalInstanceNickTaskResult() { IsOK = false, AnimalInstance = null };
                }
            }
            else
            {
            }
        }

        protected override Type GetResultType()
        {
            return typeof (SetAnimalInstanceNickTaskResult);
        }
    }
}
