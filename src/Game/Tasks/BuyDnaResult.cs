/*
 * Holds the result of a DNA purchase task, which carries only the user state returned by the
 * server.
 */
using Framework.Network;
using Framework.Utils.Patterns;
using Framework.Utils.Tasks;
using Game.Docs.Shared;
using Game.Network;
using Newtonsoft.Json.Linq;
using Framework.Localize;

namespace Game.Tasks
{
    public class BuyDnaResult : TaskResult
    {
        public ServerUserState userState;
    }
}
