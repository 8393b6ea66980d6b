using System.Collections.Generic;

/// <summary>
/// A dictionary the documents keep; Json.NET writes it as a JSON object of its entries.
/// </summary>
public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>
{
    public SerializableDictionary()
    {
    }

    public SerializableDictionary(IDictionary<TKey, TValue> dictionary) : base(dictionary)
    {
    }
}
