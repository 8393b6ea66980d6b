/*
 * Declares RemoveUsersByDateResult, a TaskResult subtype that adds no members of its own and
 * carries only what TaskResult defines.
 */
using Framework.Network;
using Game.Docs.Shared;
using Game.Screens;
using Framework.Utils.Patterns;
using Framework.Network.Terminals;
using Game.Network;
using Framework.IO.DocumentService;
using Framework.Utils;
using Framework.Utils.Logging;
using Framework.Utils.Tasks;
using Game.Docs.Shared.Archetypes.Missions;
using Game.Docs.Shared.Archetypes;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Framework.IO;
using FyberPlugin;
namespace Game.Tasks
{
    public class RemoveUsersByDateResult : TaskResult
    {
    }
}
