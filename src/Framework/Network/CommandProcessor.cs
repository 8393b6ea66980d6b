using System;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Framework.Network
{
    /// <summary>
    /// How a message travels: Uncompressed is the JSON object itself.
    /// </summary>
    public enum MessageFormat
    {
        Uncompressed
    }

    /// <summary>
    /// The dispatcher side of the protocol, and the message encoding both sides share. Process
    /// decodes a request, hands it to ProcessCommand and answers it.
    /// </summary>
    public abstract class CommandProcessor
    {
        private string _lastStatusMessage = string.Empty;

        /// <summary>
        /// Encodes a JSON object as a message. rawSize is the UTF-8 size of the JSON and
        /// binarySize that of the encoded message. Null when json is not a JSON object.
        /// </summary>
        public static JObject EncodeJSON(string json, MessageFormat format, out int rawSize, out int binarySize)
        {
            rawSize = 0;
            binarySize = 0;
            JObject message;
            try
            {
                message = JObject.Parse(json);
            }
            catch (Exception)
            {
                return null;
            }

            rawSize = Encoding.UTF8.GetByteCount(json);
            binarySize = Encoding.UTF8.GetByteCount(message.ToString());
            return message;
        }

        /// <summary>
        /// Decodes a message. Malformed text gives null when nullOnError is set (the send thread
        /// then counts the answer as not received) and throws otherwise; text that is JSON but not
        /// an object gives null.
        /// </summary>
        public static JObject DecodeJSON(string text, bool nullOnError, out int rawSize, out int binarySize)
        {
            rawSize = 0;
            binarySize = text == null ? 0 : Encoding.UTF8.GetByteCount(text);
            try
            {
                JObject message = JToken.Parse(text) as JObject;
                rawSize = message == null ? 0 : binarySize;
                return message;
            }
            catch (Exception)
            {
                if (!nullOnError)
                {
                    throw;
                }
                return null;
            }
        }

        public string Process(string json, out bool decodingError)
        {
            int rawSize;
            int binarySize;
            JObject request = DecodeJSON(json, true, out rawSize, out binarySize);
            decodingError = request == null;

            string response;
            if (decodingError)
            {
                _lastStatusMessage = "Request could not be decoded";
                response = ErrorResponse();
            }
            else
            {
                try
                {
                    _lastStatusMessage = "OK";
                    bool exception;
                    ProcessCommand(request, out response, out exception);
                }
                catch (Exception e)
                {
                    _lastStatusMessage = e.Message;
                    response = ErrorResponse();
                }
            }

            JObject encoded = EncodeJSON(response, MessageFormat.Uncompressed, out rawSize, out binarySize);
            return encoded.ToString();
        }

        /// <summary>
        /// The text the last command left about how it went; the dispatcher sends it as Status.
        /// </summary>
        public string GetLastStatusMessage()
        {
            return _lastStatusMessage;
        }

        protected void SetLastStatusMessage(string message)
        {
            _lastStatusMessage = message;
        }

        /// <summary>
        /// Handles one decoded request. Returns whether the command succeeded; strResponseOut is
        /// the JSON answer and bExceptionOut tells an unrecognised or failed command.
        /// </summary>
        protected abstract bool ProcessCommand(JObject jsonRequest, out string strResponseOut, out bool bExceptionOut);

        private string ErrorResponse()
        {
            JObject response = new JObject();
            response.Add("Result", "-1");
            response.Add("Status", _lastStatusMessage);
            return response.ToString();
        }
    }
}
