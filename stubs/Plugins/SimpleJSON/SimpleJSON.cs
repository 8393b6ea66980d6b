// Stand-in for SimpleJSON (global namespace): JSONNode, JSONClass, JSONArray and JSONData as
// src/Framework/IO/JSONSerializer.cs, src/Framework/Store/StoreInfo.cs and StoreManager.cs use
// them. Each node wraps a Newtonsoft JToken (JObject, JArray or JValue) and hands the work on to
// it: Parse reads JSON (strings are kept as written, dates are not converted), the key indexer
// reads an object's member (null when missing), Add adds to the wrapped token, and ToString()
// writes compact JSON.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public abstract class JSONNode
{
	internal abstract JToken Token { get; }

	// An object gives a JSONClass, an array a JSONArray, anything else a JSONData. Malformed JSON
	// throws (a JsonReaderException).
	public static JSONNode Parse(string aJSON)
	{
		using (JsonTextReader reader = new JsonTextReader(new StringReader(aJSON)))
		{
			reader.DateParseHandling = DateParseHandling.None;
			return Wrap(JToken.ReadFrom(reader));
		}
	}

	internal static JSONNode Wrap(JToken token)
	{
		if (token == null)
			return null;
		JObject obj = token as JObject;
		if (obj != null)
			return new JSONClass(obj);
		JArray array = token as JArray;
		if (array != null)
			return new JSONArray(array);
		return new JSONData((JValue)token);
	}

	// The member of an object node; null when the key is missing or this node is not an object.
	public virtual JSONNode this[string aKey]
	{
		get { return null; }
	}

	// Adds a member to an object node (replacing one with the same key) or, ignoring the key,
	// an item to an array node.
	public abstract void Add(string aKey, JSONNode aItem);

	public JSONArray AsArray
	{
		get { return this as JSONArray; }
	}

	public override string ToString()
	{
		return Token.ToString(Formatting.None);
	}

	// A string value gives its text, JSON null (or a missing node) gives null, and any other node
	// gives its JSON (12, true, {"a":1}).
	public static implicit operator string(JSONNode d)
	{
		if (d == null || d.Token.Type == JTokenType.Null)
			return null;
		if (d.Token.Type == JTokenType.String)
			return (string)((JValue)d.Token).Value;
		return d.ToString();
	}
}

public class JSONClass : JSONNode
{
	private readonly JObject _object;

	public JSONClass()
		: this(new JObject())
	{
	}

	internal JSONClass(JObject obj)
	{
		_object = obj;
	}

	internal override JToken Token
	{
		get { return _object; }
	}

	public override JSONNode this[string aKey]
	{
		get { return Wrap(_object[aKey]); }
	}

	public override void Add(string aKey, JSONNode aItem)
	{
		_object[aKey] = aItem.Token;
	}
}

public class JSONArray : JSONNode
{
	private readonly JArray _array;

	public JSONArray()
		: this(new JArray())
	{
	}

	internal JSONArray(JArray array)
	{
		_array = array;
	}

	internal override JToken Token
	{
		get { return _array; }
	}

	public override void Add(string aKey, JSONNode aItem)
	{
		Add(aItem);
	}

	public void Add(JSONNode aItem)
	{
		_array.Add(aItem.Token);
	}

	public IEnumerator<JSONNode> GetEnumerator()
	{
		foreach (JToken item in _array)
			yield return Wrap(item);
	}
}

public class JSONData : JSONNode
{
	private readonly JValue _value;

	public JSONData(string aData)
		: this(new JValue(aData))
	{
	}

	internal JSONData(JValue value)
	{
		_value = value;
	}

	internal override JToken Token
	{
		get { return _value; }
	}

	public override void Add(string aKey, JSONNode aItem)
	{
		throw new System.InvalidOperationException("a JSON value has no members");
	}
}
