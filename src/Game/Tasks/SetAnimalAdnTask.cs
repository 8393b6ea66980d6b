/*
 * Sends the ADN points for one animal archetype to the server and marks the task OK when the
 * response's result code is 0. The message is scheduled in the constructor, so BeginTask and
 * UpdateTask are empty.
 */
using System;
using Framework.Network;
using Framework.Utils.Patterns;
using Framework.Utils.Tasks;
using Game.Docs.Shared.Archetypes;
using Game.Network;
using Newtonsoft.Json.Linq;

namespace Game.Tasks
{
  public class SetAnimalAdnTaskResult : TaskResult
  {
    public AllAnimalAdnResponse _allAnimalAdnResponse;
  }

  internal class SetAnimalAdnTask : NetworkTask
  {
    public SetAnimalAdnTask( string archetypeID, float adnPoints )
    {
      Singleton<NetworkScheduler>.Instance.ScheduleMessage(CommandBuilder.BuildCommandSetAnimalAdn(archetypeID, adnPoints), OnMessageResponse);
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

    protected override Type GetResultType()
    {
      return typeof (SetAnimalAdnTaskResult);
    }

    protected override void OnMessageResponse(NetworkMessage message)
    {
      // Runs first so that _result.ResultCode holds this response's code before it is tested.
      base.OnMessageResponse(message);
      this._bIsFinished = true;
      if (message.State == NetworkMessage.MessageState.HasResponse)
      {
        if (this._result.ResultCode == 0)
          this._result.IsOK = true;
        else
          ;
      }
      else
        ;
    }
  }
}
