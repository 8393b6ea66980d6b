using System;
using Framework.Network;
using Game.Network;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Game.Tests
{
    public class NetworkTests
    {
        private static JObject Request()
        {
            JObject request = CommandBuilder.BuildCommandGetServerVersion("English", 1, CurrentVersion.version);
            request.Add("PersistentID", "0");
            request.Add("DeviceID", "device");
            request.Add("Guid", Guid.Empty.ToString());
            return request;
        }

        [Theory]
        [InlineData(MessageFormat.Uncompressed)]
        [InlineData(MessageFormat.GZip)]
        public void ClientMessageIsAnsweredInItsOwnFormat(MessageFormat format)
        {
            ZooServer server = new ZooServer(ZooContent.Load(), 1);
            int raw;
            int binary;
            JObject sent = CommandProcessor.EncodeJSON(Request().ToString(), format, out raw, out binary);
            Assert.Equal(format == MessageFormat.GZip, sent["GZip"] != null);

            bool decodingError;
            string answer = server.Process(sent.ToString(), out decodingError);

            Assert.False(decodingError);
            Assert.Equal(format == MessageFormat.GZip, JObject.Parse(answer)["GZip"] != null);
            JObject response = CommandProcessor.DecodeJSON(answer, true, out raw, out binary);
            Assert.Equal(0, (int)response["Result"]);
            Assert.NotNull(response["ServerVersionResponse"]);
        }

        [Fact]
        public void UndecodableMessageIsAnsweredWithAnErrorNullOrThrown()
        {
            ZooServer server = new ZooServer(ZooContent.Load(), 1);
            bool decodingError;
            string answer = server.Process("{\"GZip\": \"not gzip\"}", out decodingError);

            int raw;
            int binary;
            Assert.True(decodingError);
            Assert.Equal(-1, (int)CommandProcessor.DecodeJSON(answer, true, out raw, out binary)["Result"]);
            Assert.Null(CommandProcessor.DecodeJSON("[1, 2]", false, out raw, out binary));
            Assert.Null(CommandProcessor.DecodeJSON("{ not json", true, out raw, out binary));
            Assert.ThrowsAny<JsonException>(() => CommandProcessor.DecodeJSON("{ not json", false, out raw, out binary));
        }
    }
}
