/*
 * Task result that carries an AnimalInstance override and a new ServerUserState for the caller.
 */
namespace Game.Tasks
{
    using Framework.Utils.Tasks;
    using Game.Docs.Shared;

    public class AnimalFusionTaskResult : TaskResult
    {
        public AnimalInstance animalInstance1Override;
        public ServerUserState NewServerUserState;
    }
}
