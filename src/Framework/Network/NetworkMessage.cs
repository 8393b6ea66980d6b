/*
 * Wraps one JSON request with the bookkeeping needed to track it through sending, retrying and
 * completion. Each Notify method moves the message to a MessageState and stamps the matching tick
 * counter, so the fields record when it was registered, last sent and answered. The response
 * handler and timeout are only stored here for other code to read. Nothing in this class invokes
 * the handler or checks the timeout.
 */
using UnityEngine;
using System;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace Framework.Network
{
	public class NetworkMessage
	{
		public enum MessageState
		{
			Created,
			Enqueued,
			Sending,
			Resending,
			HasResponse,
			Timeout,
			Error
		}
		
		private JObject _jsonRequest;
		private JObject _jsonResponse;
		
		// state tracking
		private MessageState _state;
		/// <summary>
		/// Stays -1 until NotifyEnqueued assigns an ID.
		/// </summary>
		private int _nPersistentID;
		/// <summary>
		/// Ticks come from DateTime.Now.Ticks, in 100-nanosecond units of local time. A value of 0
		/// means the event has not happened yet.
		/// </summary>
		private long _lRegisterTicks;
		private long _lLastSentTicks;
		private long _lResponseTicks;
		/// <summary>
		/// Stays -1 before the first send. NotifySending sets it to 0 and each NotifyResending adds
		/// one, so after two resends it reads 2.
		/// </summary>
		private int _nRetryCounter;
		/// <summary>
		/// Stays 1.0 until NotifyRequestCompression supplies a ratio.
		/// </summary>
		private float _requestCompressionRatio;
		
		private float _fTimeoutSeconds;
		private string _errorMessage;
		
		private NetworkScheduler.MessageResponseHandler _onReponse;
		
		
		public NetworkMessage(JObject json, NetworkScheduler.MessageResponseHandler onResponse, float fTimeoutSeconds)
		{
			_jsonRequest					= json;
			_jsonResponse					= null;
			
			_state 							= MessageState.Created;
			_nPersistentID					= -1;
			_lRegisterTicks					= 0;
			_lLastSentTicks					= 0;
			_lResponseTicks					= 0;
			_nRetryCounter					= -1;
			_requestCompressionRatio		= 1.0f;
			
			_onReponse						= onResponse;
			_fTimeoutSeconds				= fTimeoutSeconds;
		}

		#region getters / setters
		
		public JObject JSONRequest
		{
			get { return _jsonRequest; }
			set { _jsonRequest = value; }
		}
		
		public JObject JSONResponse
		{
			get { return _jsonResponse; }
		}
		
		public MessageState State
		{
			get { return _state; }
		}
		
		public int PersistentID
		{
			get { return _nPersistentID; }
		}
		
		public long RegisterTicks
		{
			get { return _lRegisterTicks; }
		}
		
		public long LastSentTicks
		{
			get { return _lLastSentTicks; }
		}
		
		public long ResponseTicks
		{
			get { return _lResponseTicks; }
		}
		
		public int RetryCounter
		{
			get { return _nRetryCounter; }
		}

		public float RequestCompressionRatio
		{
			get { return _requestCompressionRatio; }
		}
		
		public NetworkScheduler.MessageResponseHandler ResponseHandler
		{
			get { return _onReponse; }
		}

		public float TimeoutSeconds
		{
			get { return _fTimeoutSeconds; }
			set { _fTimeoutSeconds = value; }
		}

		public string ErrorMessage
		{
			get { return _errorMessage; }
		}
		
		#endregion
		

		public void NotifyEnqueued(int nPersistentID)
		{
			_state					= MessageState.Enqueued;
			_nPersistentID			= nPersistentID;
			_lRegisterTicks			= DateTime.Now.Ticks;
		}

		/// <summary>
		/// Restarts the retry count at 0, so calling it again after resends discards the earlier
		/// count.
		/// </summary>
		public void NotifySending()
		{
			_state					= MessageState.Sending;
			_nRetryCounter			= 0;
			_lLastSentTicks			= DateTime.Now.Ticks;
		}

		public void NotifyResending()
		{
			_state					= MessageState.Resending;
			_lLastSentTicks			= DateTime.Now.Ticks;
			_nRetryCounter++;
		}

		public void NotifyResponse(JObject jsonResponse)
		{
			_jsonResponse			= jsonResponse;
			_state					= MessageState.HasResponse;
			_lResponseTicks			= DateTime.Now.Ticks;
		}

		/// <summary>
		/// Only the state changes here. The response and tick fields keep whatever they held.
		/// </summary>
		public void NotifyTimeout()
		{
			_state					= MessageState.Timeout;
		}

		public void NotifyError(string error)
		{
			_state					= MessageState.Error;
			_errorMessage			= error;
		}

		public void NotifyRequestCompression(float ratio) {
			_requestCompressionRatio = ratio;
		}

		/// <summary>
		/// Zeroes the counter without touching the state or the last-sent ticks.
		/// </summary>
		public void ResetRetryCounter() {
			_nRetryCounter = 0;
		}
	}
}
