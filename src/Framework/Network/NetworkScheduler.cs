/*
 * Sends JSON commands to a server as HTTP POSTs, one at a time, from a background thread, and
 * delivers the results on Unity's main thread. ScheduleMessage stamps each request and enqueues
 * it. SendThread dequeues one message and keeps it in _messageWaitingForAnswer until it gets a
 * response. It resends the message after each timeout, and once retries run out it switches to the
 * Timeout state until Retry or DropAllMessagesAndRunAgain is called. Update drains the finished
 * messages in _listMessageResuls each frame. All state shared by both threads is guarded by
 * _lockObject. When a CommandProcessor is set, messages are processed synchronously instead.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using Newtonsoft.Json;
using Framework.Utils.Patterns;
using System.Net;
using System.IO;
using System.Threading;
using System;

namespace Framework.Network
{
    public class NetworkScheduler : Singleton<NetworkScheduler>
    #region Enumerators, inner classes and delegates
    {
        /// <summary>
        /// Running lets the send thread work. Timeout stops all sending, queued messages included,
        /// until Retry or DropAllMessagesAndRunAgain sets Running again.
        /// </summary>
        public enum SchedulerState { 
            Running, 
            Timeout,
        }

        public delegate void MessageResponseHandler(NetworkMessage message);
        #endregion
        
        #region Events
        /// <summary>
        /// Raised in Update, on the main thread, once for each finished message in the Timeout
        /// state. A message that finishes while no handler is subscribed is not reported later.
        /// </summary>
        public event MessageResponseHandler OnTimeoutStateEnter;
        /// <summary>
        /// Raised in Update, on the main thread, once for each finished message in the Error state.
        /// It follows the same rule: a message that finishes with no subscriber is not reported
        /// later.
        /// </summary>
        public event MessageResponseHandler OnErrorStateEnter;
        #endregion

        /// <summary>
        /// Every property reads or writes its field under _lockObject because the send thread reads
        /// them at the same time. They throw if used before Awake has created the lock.
        /// </summary>
        public SchedulerState State { get { lock (_lockObject) { return _state; } } }
        public string ServerURL { 
            get { lock (_lockObject) { return _serverURL; } } 
            set { lock (_lockObject) { _serverURL = value; } } 
        }
        /// <summary>
        /// -1 means no limit: the retry checks in SendThread never treat a message as having too
        /// many retries.
        /// </summary>
        public int MaxRetries {
            get { lock (_lockObject) { return _maxRetries; } }
            set { lock (_lockObject) { _maxRetries = value; } }
        }
        /// <summary>
        /// Default used for messages scheduled without a positive override. Each message keeps the
        /// timeout it was scheduled with.
        /// </summary>
        public float TimeoutSeconds { 
            get { lock (_lockObject) { return _timeoutSeconds; } } 
            set { lock (_lockObject) { _timeoutSeconds = value; } }
        }
        private MessageFormat Format
        {
            get { lock (_lockObject) { return _messageFormat; } }
            set { lock (_lockObject) { _messageFormat = value; } }
        }
        private bool UseEncryption
        {
            get { lock (_lockObject) { return _useEncryption; } }
            set { lock (_lockObject) { _useEncryption = value; } }
        }

        #region Unity's Awake, Update, Destroy and OnApplicationQuit methods
        /// <summary>
        /// Creates every shared collection and the lock before starting the send thread, because
        /// SendThread uses them from its first iteration.
        /// </summary>
        public override void Awake()
        {
            base.Awake();

            _state = SchedulerState.Running;

            // IDs start at 0 and go up by one for each scheduled message.
            _nCurrentMessageID = 0;
            _queueMessages = new Queue<NetworkMessage>();
            _listMessageResuls = new List<NetworkMessage>();

            _isGroupingActive = false;
            _listMessagesGrouped = new List<string>();

            _msgLog = new List<string>();
            _msgLogInit = false;
            _persistentDataPath = Application.persistentDataPath;

            _lockObject = new object();
            _messageWaitingForAnswer = null;

            _bDebugMessages = false;
            _bExitThread = false;

            try
            {
                _thread = new Thread(SendThread);
                _thread.Start();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Only raises the exit flag. The send thread sees it at the end of its current iteration,
        /// which may first have to finish an HTTP request. The thread is not joined.
        /// </summary>
        void OnDestroy()
        {
            lock (_lockObject)
            {
                _bExitThread = true;
            }
        }    

        /// <summary>
        /// Copies finished messages out under the lock, then runs events and handlers after
        /// releasing it. This way the send thread is not blocked while user code runs. For each
        /// batch, all timeout events run first, then all error events, then all response handlers.
        /// A message in the Timeout or Error state also reaches its handler.
        /// </summary>
        void Update()
        {
            List<NetworkMessage> listEventTimeoutsOnMainThread = null;
            List<NetworkMessage> listEventErrorOnMainThread = null;
            List<NetworkMessage> listCallbacksOnMainThread = null;

            lock (_lockObject)
            {
                // Pressing D sets a flag that makes the send thread log its state once and then
                // clear the flag.
                if (Input.GetKeyDown(KeyCode.D))
                {
                    _bDebugMessages = !_bDebugMessages;
                }

                for (int i = 0; i < _listMessageResuls.Count; i++)
                {
                    if (_listMessageResuls[i].State == NetworkMessage.MessageState.Timeout && OnTimeoutStateEnter != null)
                    {
                        if (listEventTimeoutsOnMainThread == null)
                        {
                            listEventTimeoutsOnMainThread = new List<NetworkMessage>();
                        }
                        listEventTimeoutsOnMainThread.Add(_listMessageResuls[i]);
                    }

                    if (_listMessageResuls[i].State == NetworkMessage.MessageState.Error && OnErrorStateEnter != null)
                    {
                        if (listEventErrorOnMainThread == null)
                        {
                            listEventErrorOnMainThread = new List<NetworkMessage>();
                        }
                        listEventErrorOnMainThread.Add(_listMessageResuls[i]);
                    }

                    if (_listMessageResuls[i].ResponseHandler != null)
                    {
                        if (listCallbacksOnMainThread == null)
                        {
                            listCallbacksOnMainThread = new List<NetworkMessage>();
                        }
                        listCallbacksOnMainThread.Add(_listMessageResuls[i]);
                    }
                }
                // Clearing the list here means each result is delivered at most once, even if
                // nothing picked it up.
                _listMessageResuls.Clear();
            }

            if (listEventTimeoutsOnMainThread != null)
            {
                for (int i = 0; i < listEventTimeoutsOnMainThread.Count; i++)
                {
                    OnTimeoutStateEnter(listEventTimeoutsOnMainThread[i]);
                }
            }

            if (listEventErrorOnMainThread != null)
            {
                for (int i = 0; i < listEventErrorOnMainThread.Count; i++)
                {
                    OnErrorStateEnter(listEventErrorOnMainThread[i]);
                }
            }

            if (listCallbacksOnMainThread != null)
            {
                for (int i = 0; i < listCallbacksOnMainThread.Count; i++)
                {
                    listCallbacksOnMainThread[i].ResponseHandler(listCallbacksOnMainThread[i]);
                }
            }
        }
        #endregion

        #region Public methods
        public void SetUserGuid(System.Guid userGuid)
        {
            lock (_lockObject)
            {
                _userGuid = userGuid;
            }
        }
        public void UseLocalCommandProcessor(CommandProcessor commandProcessor)
        {
            _commandProcessor = commandProcessor;
        }
        /// <summary>
        /// Parses the text with JObject.Parse, which throws on malformed JSON, and passes it to the
        /// JObject overload.
        /// </summary>
        public void ScheduleMessage(string strJSONData, MessageResponseHandler onResponse, float fTimeoutSecondsOverride = -1.0f)
        {
            JObject jsonData = JObject.Parse(strJSONData);
            if (jsonData != null)
            {
                ScheduleMessage(jsonData, onResponse, fTimeoutSecondsOverride);
            }
        }
        /// <summary>
        /// The request must have a Command property. It must not already hold PersistentID,
        /// DeviceID or Guid, because JObject.Add throws on a duplicate name.
        /// </summary>
        public void ScheduleMessage(JObject jsonData, MessageResponseHandler onResponse, float fTimeoutSecondsOverride = -1.0f)
        {
            UnityEngine.Debug.Log("Scheduling command " + jsonData["Command"].Value<string>());

            // Only an override above zero is used; the default -1, zero or any negative value
            // falls back to TimeoutSeconds. Example: an override of 30 gives 30 seconds, while an
            // override of 0 with TimeoutSeconds at 10 gives 10.
            float fCurrentTimeout = fTimeoutSecondsOverride > 0.0f ? fTimeoutSecondsOverride : TimeoutSeconds;
            NetworkMessage message = new NetworkMessage(jsonData, onResponse, fCurrentTimeout);

            // Post-increment, so the first message gets ID 0.
            int nCurrentMessageID = _nCurrentMessageID++;
            message.NotifyEnqueued(nCurrentMessageID);

            message.JSONRequest.Add("PersistentID", message.PersistentID.ToString());
            message.JSONRequest.Add("DeviceID", SystemInfo.deviceUniqueIdentifier);
            // The GUID sent is whatever SetUserGuid stored most recently.
            message.JSONRequest.Add("Guid", _userGuid.ToString());

            // Without a local processor the message joins the queue for the send thread; with one,
            // it is processed right here.
            if (_commandProcessor == null)
            {
                lock (_lockObject)
                {
                    _queueMessages.Enqueue(message);
                }
            }
            else
            {
                //Do a local send in the main thread
                LogMessage(message, "LOCALSEND  ", true);
                message.NotifySending();
                bool bDecodingError = false;

                // Runs synchronously on the caller's thread. No timeout or retry applies, the
                // handler is called directly rather than from Update, and the timeout and error
                // events are never raised for this message.
                string strResponse = _commandProcessor.Process(jsonData.ToString(), out bDecodingError);
                // JObject.Parse throws if the processor's reply is not valid JSON.
                message.NotifyResponse(JObject.Parse(strResponse));

                if (message.ResponseHandler != null)
                {
                    message.ResponseHandler(message);
                }

                LogMessage(message, "LOCALRECEIVE  ", false);
            }
        }

        /// <summary>
        /// A second call while a group is open is ignored and keeps the messages already added.
        /// </summary>
        public void BeginMessageGroup()
        {
            if (_isGroupingActive == true)
            {
                return;
            }

            _isGroupingActive = true;
            _listMessagesGrouped.Clear();
        }
        /// <summary>
        /// Ignored unless a group is open.
        /// </summary>
        public void AddGroupedMessage(string strJSONData)
        {
            if (_isGroupingActive == false)
            {
                return;
            }

            _listMessagesGrouped.Add(strJSONData);
        }
        public void AddGroupedMessage(JObject jsonData)
        {
            AddGroupedMessage(jsonData.ToString());
        }
        /// <summary>
        /// Builds one MultiCommand request whose Commands array holds each grouped message as a
        /// JSON string element, not as a nested object. It schedules that request with the default
        /// timeout. An open group with no messages still sends an empty Commands array. Does
        /// nothing if no group is open.
        /// </summary>
        public void EndMessageGroupAndSchedule(MessageResponseHandler onResponse)
        {
            if (_isGroupingActive == true)
            {
                _isGroupingActive = false;

                JObject requestJSON = new JObject();
                JArray arrayMessages = new JArray();

                requestJSON.Add("Command", "MultiCommand");
                for (int i = 0; i < _listMessagesGrouped.Count; i++)
                {
                    arrayMessages.Add(_listMessagesGrouped[i]);
                }
                requestJSON.Add("Commands", arrayMessages);

                ScheduleMessage(requestJSON, onResponse);

                _listMessagesGrouped.Clear();
            }
        }

        /// <summary>
        /// Returns null if Responses is absent and throws InvalidCastException if it is not an
        /// array. The Commands getter below behaves the same way.
        /// </summary>
        private JArray GetMessageGroupResponses(NetworkMessage message)
        {
            return (JArray)message.JSONResponse["Responses"];
        }
        private JArray GetMessageGroupRequests(NetworkMessage message)
        {
            return (JArray)message.JSONRequest["Commands"];
        }

        /// <summary>
        /// Resumes sending after a Timeout state. The message that timed out is still in
        /// _messageWaitingForAnswer, and its last send is already older than its timeout. So the
        /// next SendThread pass resends it, this time with its retry counter reset.
        /// </summary>
        public void Retry()
        {
            lock (_lockObject)
            {
                _state = SchedulerState.Running;
                if (_messageWaitingForAnswer != null)
                {
                    _messageWaitingForAnswer.ResetRetryCounter();
                }
            }
        }
        /// <summary>
        /// Forgets the in-flight message and every queued one. If the send thread is still in a
        /// request for the dropped message, AddResult's identity check discards that result, so its
        /// handler never runs.
        /// </summary>
        public void DropAllMessagesAndRunAgain()
        {
            lock (_lockObject)
            {
                _messageWaitingForAnswer = null;
                _queueMessages.Clear();
                _state = SchedulerState.Running;
            }
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Loops until the exit flag is set. While Running, it either checks the one in-flight
        /// message for a timeout or, if none is in flight, dequeues the next one. So messages go
        /// out strictly one after another, in queue order. HTTP calls run outside the lock so the
        /// main thread never waits on them.
        /// </summary>
        private void SendThread()
        {
            while (true)
            {
                lock (_lockObject)
                {
                    if (_bDebugMessages == true)
                    {
                        UnityEngine.Debug.Log("State = " + State.ToString() + ". Waiting messages = " + ((_messageWaitingForAnswer == null) ? 0 : 1) + ". Message queue = " + _queueMessages.Count);
                        _bDebugMessages = false;
                    }
                }                
                
                if (State == SchedulerState.Running)
                {
                    NetworkMessage messageWaiting;
                    lock (_lockObject)
                    {
                        messageWaiting = _messageWaitingForAnswer;
                    }
                    if (messageWaiting != null)
                    {
                        // Time since the last send, in seconds. With a 10-second timeout, a
                        // message sent 12 seconds ago is handled now, while one sent 8 seconds ago
                        // keeps waiting.
                        long elapsedTicks = System.DateTime.Now.Ticks - messageWaiting.LastSentTicks;
                        System.TimeSpan elapsedSpan = new System.TimeSpan(elapsedTicks);

                        if ((float)elapsedSpan.TotalSeconds > messageWaiting.TimeoutSeconds)
                        {
                            // With MaxRetries 3, a counter of 3 or more counts as too many; with
                            // MaxRetries -1 nothing ever does.
                            bool bToManyRetries = messageWaiting.RetryCounter >= MaxRetries && MaxRetries != -1;
                            // A message already in the Timeout state with a counter of 0 is resent
                            // rather than timed out again. This matters when MaxRetries is 0.
                            bool bFirstTimeout = messageWaiting.State == NetworkMessage.MessageState.Timeout && messageWaiting.RetryCounter == 0;

                            if (bToManyRetries && !bFirstTimeout)
                            {
                                // The message stays in flight. Switching the state stops the loop
                                // until Retry or DropAllMessagesAndRunAgain. The identity check
                                // below skips this if the message was dropped in the meantime.
                                messageWaiting.NotifyTimeout();

                                lock (_lockObject)
                                {
                                    if (_messageWaitingForAnswer == messageWaiting)
                                    {
                                        _state = SchedulerState.Timeout;
                                        _listMessageResuls.Add(messageWaiting);
                                    }
                                }
                            }
                            else
                            {
                                messageWaiting.NotifyResending();
                                JObject jsonReceived = null;

                                // If this resend fails, the message stays in flight and the next
                                // timeout check decides again.
                                if (InternalSendMessage(messageWaiting, out jsonReceived) == true)
                                {
                                    messageWaiting.NotifyResponse(jsonReceived);
                                    AddResult(messageWaiting);
                                    LogMessage(messageWaiting, "RECEIVED    ", false);
                                }
                            }
                        }
                    }
                    else
                    {
                        NetworkMessage messageSending = null;
                        lock (_lockObject)
                        {
                            if (_queueMessages.Count > 0)
                            {
                                // The message becomes the in-flight one before it is sent, so
                                // DropAllMessagesAndRunAgain can cancel it during the request.
                                _messageWaitingForAnswer = _queueMessages.Dequeue();
                                messageSending = _messageWaitingForAnswer;
                            }
                        }

                        if (messageSending != null)
                        {
                            messageSending.NotifySending();

                            JObject jsonReceived = null;
                            if (InternalSendMessage(messageSending, out jsonReceived) == true)
                            {
                                messageSending.NotifyResponse(jsonReceived);
                                AddResult(messageSending);
                                LogMessage(messageSending, "RECEIVED    ", false);
                            }
                            else
                            {
                                // A failed first send gets one immediate resend if retries remain.
                                // If that also fails, the message stays in flight and the timeout
                                // path above takes over.
                                bool bToManyRetries = messageSending.RetryCounter >= MaxRetries && MaxRetries != -1;
                                // A message dropped while it was being sent is not sent again.
                                if (!bToManyRetries && _messageWaitingForAnswer == messageSending)
                                {
                                    messageSending.NotifyResending();
                                    if (InternalSendMessage(messageSending, out jsonReceived) == true)
                                    {
                                        messageSending.NotifyResponse(jsonReceived);
                                        AddResult(messageSending);
                                        LogMessage(messageSending, "RECEIVED    ", false);
                                    }
                                }
                                else if (messageSending.State != NetworkMessage.MessageState.Error)
                                {
                                    // Retries are used up and the message is not in the Error
                                    // state; for example, an encoding or decoding failure returns
                                    // false without NotifyError. A response with Result -4 is
                                    // built for it and delivered like a real one.
                                    jsonReceived = new JObject();
                                    jsonReceived.Add("Result", -4);
                                    messageSending.NotifyResponse(jsonReceived);

                                    AddResult(messageSending);
                                    LogMessage(messageSending, "RECEIVED    ", false);
                                }
                                else
                                {
                                    // A message already in the Error state is delivered as it is,
                                    // so Update can raise the error event.
                                    AddResult(messageSending);
                                }
                            }
                        }
                    }
                }

                bool bExit = false;
                lock (_lockObject)
                {
                    bExit = _bExitThread;
                }

                if (bExit == true)
                {
                    UnityEngine.Debug.Log("Exiting communication thread");
                    return;
                }
                
                // Sleep(0) only gives up the rest of the time slice, so the loop keeps polling
                // without pause.
                Thread.Sleep(0);
            }
        }
        /// <summary>
        /// Hands a finished message to Update, unless DropAllMessagesAndRunAgain dropped it while
        /// it was being sent.
        /// </summary>
        private void AddResult(NetworkMessage message)
        {
            lock (_lockObject)
            {
                if (_messageWaitingForAnswer == message)
                {
                    _listMessageResuls.Add(message);
                    _messageWaitingForAnswer = null;
                }
            }
        }
        /// <summary>
        /// Posts msg.JSONRequest, encoded by CommandProcessor.EncodeJSON in the current Format, and
        /// decodes the reply with DecodeJSON. Returns true only when jObjectResponse holds a
        /// decoded response. Exceptions are recorded with NotifyError and give false. An encoding
        /// or decoding failure also gives false, but records nothing on the message.
        /// </summary>
        private bool InternalSendMessage(NetworkMessage msg, out JObject jObjectResponse)
        {            
            jObjectResponse = null;

            MessageFormat format = Format;
            HttpWebRequest httpWebRequest = null;
            try
            {
                // If ServerURL is not a usable URI, Create throws and the message gets the
                // exception text as its error.
                httpWebRequest = HttpWebRequest.Create(ServerURL) as HttpWebRequest;
            }
            catch (Exception ex)
            {
                msg.NotifyError(ex.Message);
                return false;
            }
            
            // The same limit covers the connection and each stream read or write: 10 seconds
            // becomes 10000 ms.
            httpWebRequest.Timeout = (int)(msg.TimeoutSeconds * 1000.0f);      //Seconds -> Milliseconds
            httpWebRequest.ReadWriteTimeout = (int)(msg.TimeoutSeconds * 1000.0f);      //Seconds -> Milliseconds
            httpWebRequest.ContentType = "application/json; charset=utf-8";
            httpWebRequest.Method = "POST";

            try
            {                
                // Disposing the writer closes the request stream, which has to happen before
                // GetResponse is called below.
                using (System.IO.StreamWriter streamWriter = new System.IO.StreamWriter(httpWebRequest.GetRequestStream()))
                {
                    int nRawSize = 0;
                    int nBinarySize = 0;

                    JObject jsonEncoded = null;
                    jsonEncoded = CommandProcessor.EncodeJSON(msg.JSONRequest.ToString(), format, out nRawSize, out nBinarySize);
                    if (jsonEncoded == null)
                    {
                        UnityEngine.Debug.LogError("Error encoding message");
                        return false;
                    }                    
                    string strMessageToSend = jsonEncoded.ToString();

                    // Ratio of raw size to encoded size. Example: 1200 raw to 400 encoded gives
                    // 3.0, so the encoding is kept. 500 raw to 600 encoded gives about 0.83, so
                    // the request is encoded again as Uncompressed.
                    float fCompressionRatio = (float)nRawSize / (float)nBinarySize;

                    //If compression > rawsize -> non compressed, just to save bandwidth
                    if (fCompressionRatio < 1.0f)
                    {
                        jsonEncoded = CommandProcessor.EncodeJSON(msg.JSONRequest.ToString(), MessageFormat.Uncompressed, out nRawSize, out nBinarySize);
                        if (jsonEncoded != null)
                        {
                            strMessageToSend = jsonEncoded.ToString();
                        }
                    }

                    // A ratio is recorded only when encoding changed the size, so an uncompressed
                    // send records nothing.
                    if (nRawSize != nBinarySize && nBinarySize > 0)
                    {
                        msg.NotifyRequestCompression((float)nRawSize / (float)nBinarySize);
                    }
                    streamWriter.Write(strMessageToSend);
                }
            }
            catch (WebException ex)
            {
                msg.NotifyError(ex.Message);
                return false;
            }
            catch (Exception ex)
            {
                msg.NotifyError(ex.Message);
                return false;
            }

            LogMessage(msg, "SENT    ", true);
            
            try
            {
                string responseText = null;
                
                // Exceptions from the response or decoding are recorded as errors on the
                // message and the send thread keeps running.
                using (var httpStream = (HttpWebResponse)httpWebRequest.GetResponse())
                {
                    using (var txtStream = new StreamReader(httpStream.GetResponseStream()))
                    {
                        responseText = txtStream.ReadToEnd();

                        int nRawSize = 0;
                        int nBinarySize = 0;
                        // A null result from DecodeJSON counts as failure even though the HTTP
                        // exchange itself succeeded.
                        jObjectResponse = CommandProcessor.DecodeJSON(responseText, true, out nRawSize, out nBinarySize);
                        if (jObjectResponse == null)
                        {
                            UnityEngine.Debug.LogError("Error decoding JSON from server");
                            return false;
                        }
                    }
                }
                
                return true;
                
            }
            catch (WebException ex)
            {
                // GetResponse throws WebException for HTTP error statuses as well as for network
                // failures. Closing any attached response releases its connection.
                if (ex.Response != null)
                {
                    ex.Response.Close();
                }
                msg.NotifyError(ex.Message);
                return false;
            }
            catch (Exception ex)
            {
                msg.NotifyError(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Builds one log line. The header holds the time, the tag, the ID zero-padded to four
        /// digits (7 becomes 0007), the command and the retry count. It is padded to 80 characters
        /// and followed by the request or response JSON.
        /// </summary>
        private void LogMessage(NetworkMessage message, string desc, bool isRequest)
        {
            string strCommand = message.JSONRequest["Command"].Value<string>();
            string strMessage = "[" + DateTime.Now + "][" + desc + "][" + message.PersistentID.ToString("0000") + "][" + strCommand + "][Retry Count: " + message.RetryCounter + "]";
            string strMessageContent = isRequest ? message.JSONRequest.ToString() : (message.JSONResponse == null ? string.Empty : message.JSONResponse.ToString());

            if (!isRequest)
            {
                // Latency runs from the message's last send to its response, both taken from the
                // message's own tick values.
                long elapsedTicks = message.ResponseTicks - message.LastSentTicks;
                System.TimeSpan elapsedSpan = new System.TimeSpan(elapsedTicks);

                strMessage += "[Response To: " + message.JSONRequest["Command"] + "]";
                strMessage += "[Latency " + (int)elapsedSpan.TotalMilliseconds + "ms]";
                strMessage += "[Length " + strMessageContent.Length + " chars]";
            }
            else
            {
                strMessage += "[Length " + strMessageContent.Length + " chars]";
                strMessage += "[Compression Ratio: " + message.RequestCompressionRatio + "]";
            }

            string msg = string.Empty;
            try
            {
                msg = strMessage.PadRight(80) + strMessageContent;
            }
            catch (Exception)
            {
            }

            // Removes escaped line breaks and unescapes quotes. It then turns JSON that was
            // embedded as a string, a quote next to a brace, back into plain braces, and finally
            // drops doubled backslashes.
            msg = msg.Replace("\\n", string.Empty);
            msg = msg.Replace("\\r", string.Empty);
            msg = msg.Replace("\\\"", "\"");
            msg = msg.Replace("\"{", "{");
            msg = msg.Replace("}\"", "}");
            msg = msg.Replace("\\\\", string.Empty);
        }
        #endregion

        #region Private members
        /// <summary>
        /// Encoding used for each request. InternalSendMessage may still fall back to Uncompressed
        /// for a single message.
        /// </summary>
        [SerializeField]
        private MessageFormat _messageFormat;

        private SchedulerState _state;

        private int _nCurrentMessageID;
        /// <summary>
        /// Messages waiting to be sent, in scheduling order. Only the send thread dequeues them.
        /// </summary>
        private Queue<NetworkMessage> _queueMessages;
        /// <summary>
        /// Finished messages handed from the send thread to Update.
        /// </summary>
        private List<NetworkMessage> _listMessageResuls;
        /// <summary>
        /// The single in-flight message, or null when nothing is being sent. Comparing against it
        /// tells the send thread whether a result is still wanted.
        /// </summary>
        private NetworkMessage _messageWaitingForAnswer;

        private string _serverURL = string.Empty;
        private System.Guid _userGuid;

        private object _lockObject;
        private Thread _thread;

        /// <summary>
        /// Not guarded by _lockObject; only the grouping methods use these fields.
        /// </summary>
        private bool _isGroupingActive;
        private List<string> _listMessagesGrouped;

        private CommandProcessor _commandProcessor;

        /// <summary>
        /// 3 by default; see MaxRetries for the meaning of -1.
        /// </summary>
        [SerializeField]
        private int _maxRetries = 3;
        [SerializeField]
        private float _timeoutSeconds = 10.0f;
        
        private List<string> _msgLog;
        private bool _msgLogInit;
        private string _persistentDataPath;

        private bool _bDebugMessages;

        [SerializeField]
        private int _consoleMaxStringLength = 600;

        private bool _bExitThread;

        [SerializeField]
        private bool _useEncryption;
        #endregion
    }
}
