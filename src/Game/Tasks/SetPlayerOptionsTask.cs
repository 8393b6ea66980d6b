/*
 * Saves the player's options to the server as a document named PlayerOptions. BeginTask serializes
 * the options to indented JSON with the shared zoo serialization settings and sends them. The
 * response handler sets IsOK only when the Result field equals Ok.
 */
using System;
using Framework.Utils.Tasks;
using Framework.Network;
using Framework.Utils.Patterns;
using Game.Docs.Shared;
using Game.Network;
using Framework.IO.DocumentService;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Game.Tasks
{
	public class SetPlayerOptionsTask : NetworkTask
	{
		private PlayerOptions _playerOptions;
		
		public SetPlayerOptionsTask ( PlayerOptions playerOptions )
		{
			_playerOptions = playerOptions;
		}

		public override void BeginTask()
		{
            var settings = CommandProcessorZoo.GetSerializationSettings(new KnownTypesBinder());
            // Serialized in BeginTask rather than in the constructor, so changes made to the
            // options object before the task begins are included.
            string documentJSon = JsonConvert.SerializeObject(_playerOptions, Newtonsoft.Json.Formatting.Indented, settings);

			Singleton<NetworkScheduler>.Instance.ScheduleMessage(CommandBuilder.BuildCommandSaveDocument("PlayerOptions", documentJSon), OnRequestSetPlayerOptionsResponse );
		}
		
		public override void UpdateTask( float fElapsed )
		{
		}

		public override void EndTask( bool bSave = true )
		{
			base.EndTask( bSave );
		}

		protected override Type GetResultType()
		{
			// The plain TaskResult is enough, since nothing is read back from the response beyond
			// the result code.
			return typeof( TaskResult );
		}
		
		private void OnRequestSetPlayerOptionsResponse ( NetworkMessage message )
		{
			base.OnMessageResponse( message );
			_bIsFinished = true;
				
			if (message.State == NetworkMessage.MessageState.HasResponse)
			{
				int ret = message.JSONResponse[ "Result" ].Value<int>();
				if (ret == (int)ProcesingExceptionReason.Reason.Ok)
				{
					_result.IsOK = true;
				}
				else
				{
					
				}
			}
		}
	}
}
