namespace Framework.IO
{
    public enum JSONSerializerResult
    {
        Success,
        Failed
    }

    /// <summary>
    /// An object that writes itself to and reads itself from a JSON node.
    /// </summary>
    public interface IJSONSerializer
    {
        void OnJSONSerialize(JSONNode json, out JSONSerializerResult result);
        void ONJSONDeserialize(JSONNode json, out JSONSerializerResult result);
    }
}
