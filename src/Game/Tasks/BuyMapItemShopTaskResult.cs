/*
 * Result holder with no logic: the cost paid, two archetype instances, an identifier string and
 * the server user state, read by whoever consumes the task result.
 */
using Framework.Network;
using Framework.Utils.Patterns;
using Game.Network;
using Game.Screens;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
namespace Game.Tasks
{
	public class BuyMapItemShopTaskResult : Framework.Utils.Tasks.TaskResult
	{
		public Game.Docs.Shared.Currency Cost;
		public Game.Docs.Shared.ArchetypeInstance ArchetypeInstance;
		public Game.Docs.Shared.ArchetypeInstance ExtraInstance;
		public string FromCrossBreedId;
		public Game.Docs.Shared.ServerUserState NewServerUserState;
	}
}
