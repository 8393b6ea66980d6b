/*
 * Sends the server text that is not JSON and checks the error answer, then checks what DecodeJSON
 * gives back for bad input, by its second argument.
 */
using Framework.Network;
using Newtonsoft.Json;
using Xunit;

namespace Game.Tests
{
    public class NetworkTests
    {
        [Fact]
        public void UndecodableMessageIsAnsweredWithAnErrorNullOrThrown()
        {
            ZooServer server = new ZooServer(ZooContent.Load(), 1);
            bool decodingError;
            string answer = server.Process("{ not json", out decodingError);

            int raw;
            int binary;
            Assert.True(decodingError);
            // The server's answer is itself valid JSON, with a Result of -1.
            Assert.Equal(-1, (int)CommandProcessor.DecodeJSON(answer, true, out raw, out binary)["Result"]);
            // An array is valid JSON but not an object, so it decodes to null.
            Assert.Null(CommandProcessor.DecodeJSON("[1, 2]", false, out raw, out binary));
            Assert.Null(CommandProcessor.DecodeJSON("{ not json", true, out raw, out binary));
            // The same bad text gives null when the second argument is true, but throws when it is
            // false.
            Assert.ThrowsAny<JsonException>(() => CommandProcessor.DecodeJSON("{ not json", false, out raw, out binary));
        }
    }
}
