/*
 * Opens a fixed store page through Application.OpenURL, calls the mission manager's Rate, and
 * marks itself finished at once without any network request; its result is a plain TaskResult.
 */
using UnityEngine;
using Game.Docs.Shared;
using Game.Screens;
using Framework.Utils.Patterns;
using Framework.Network.Terminals;
using Game.Network;
using Framework.IO.DocumentService;
using Framework.Utils;
using Game.Docs.Shared.Archetypes.Missions;
using Framework.Utils.Tasks;

namespace Game.Tasks
{
	public class RateTask : ZooTask
	{	    
	    public RateTask()
	    {
	    }
	
	    public override void BeginTask()
	    {
            Application.OpenURL("market://details?id=com.BriteBex.ZooEvolution");
            Singleton<BoardBehaviour>.Instance.MissionManager.Rate();
            _bIsFinished = true;
	    }
	
	    public override void EndTask(bool bSave = true)
	    {	    
	        base.EndTask(bSave);
	    }

        protected override System.Type GetResultType()
        {
            return typeof(TaskResult);
        }
    }
}
