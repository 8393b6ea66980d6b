/*
 * Holds two fields for a task result, a ServerUserState and an AnimalInstance, both null until
 * assigned.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Framework.Network;
using Framework.Utils.Tasks;
using Game.Docs.Shared;
using Game.Network;
using Framework.Utils.Patterns;

namespace Game.Tasks
{
    public class InvestigateAnimalTaskResult : TaskResult
    {
        public ServerUserState NewServerUserState;
        public AnimalInstance AnimalInstance;
    }
}
