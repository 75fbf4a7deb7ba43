// Stand-in for Photon's binary protocol (Protocol16): values keep their .NET types across the relay as typed JSON.
// A value where the type is open (object) is [descriptor, body] or null; descriptors: y byte, h short, i int, l long,
// f float, d double, b bool, s string, o object, H Hashtable, P PhotonPlayer, V Vector3, Q Quaternion,
// "[" + element for arrays, "{" + key + value for Dictionary<,>. Other types are refused, as Photon refuses them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

static class Wire
{
	/// <summary>
	/// Vector2, which PUN registers as a custom type next to Vector3, Quaternion and PhotonPlayer,
	/// has no descriptor here, so packing one throws NotSupportedException in this stub.
	/// </summary>
	static readonly Dictionary<char, Type> types = new Dictionary<char, Type> {
		{ 'y', typeof(byte) }, { 'h', typeof(short) }, { 'i', typeof(int) }, { 'l', typeof(long) }, { 'f', typeof(float) },
		{ 'd', typeof(double) }, { 'b', typeof(bool) }, { 's', typeof(string) }, { 'o', typeof(object) },
		{ 'H', typeof(Hashtable) }, { 'P', typeof(PhotonPlayer) }, { 'V', typeof(Vector3) }, { 'Q', typeof(Quaternion) } };
	static readonly Dictionary<Type, char> codes = new Dictionary<Type, char>();
	static readonly JsonSerializerSettings settings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };

	static Wire() { foreach (var pair in types) codes[pair.Value] = pair.Key; }

	public static JObject Parse(string text) { return JsonConvert.DeserializeObject<JObject>(text, settings); }

	public static JToken Pack(object value)
	{
		if (value == null) return JValue.CreateNull();
		return new JArray(Descriptor(value.GetType()), Body(value.GetType(), value));
	}

	public static object Unpack(JToken token)
	{
		if (token == null || token.Type == JTokenType.Null) return null;
		int at = 0;
		return Read(Parse((string)token[0], ref at), token[1]);
	}

	public static JArray PackAll(IEnumerable values)
	{
		var list = new JArray();
		foreach (object value in values) list.Add(Pack(value));
		return list;
	}

	public static object[] UnpackAll(JToken list)
	{
		var values = new List<object>();
		foreach (JToken token in list) values.Add(Unpack(token));
		return values.ToArray();
	}

	// A Hashtable of properties as [[key, value], ...]; null values stay (they remove the key on merge).
	public static JArray Pairs(Hashtable table)
	{
		var list = new JArray();
		if (table != null) foreach (DictionaryEntry e in table) list.Add(new JArray(Pack(e.Key), Pack(e.Value)));
		return list;
	}

	public static Hashtable Table(JToken pairs)
	{
		var table = new Hashtable();
		if (pairs != null) foreach (JToken pair in pairs) table[Unpack(pair[0])] = Unpack(pair[1]);
		return table;
	}

	static string Descriptor(Type t)
	{
		if (codes.TryGetValue(t, out char c)) return c.ToString();
		if (t.IsArray && t.GetArrayRank() == 1) return "[" + Descriptor(t.GetElementType());
		if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>))
			return "{" + Descriptor(t.GetGenericArguments()[0]) + Descriptor(t.GetGenericArguments()[1]);
		throw new NotSupportedException("cannot serialize(): " + t);
	}

	static Type Parse(string d, ref int at)
	{
		char c = d[at++];
		if (c == '[') return Parse(d, ref at).MakeArrayType();
		if (c == '{')
		{
			Type key = Parse(d, ref at);
			return typeof(Dictionary<,>).MakeGenericType(key, Parse(d, ref at));
		}
		return types[c];
	}

	static JToken Body(Type t, object v)
	{
		if (t == typeof(object)) return Pack(v);
		if (v == null) return JValue.CreateNull();
		if (v is Hashtable h) return Pairs(h);
		if (v is PhotonPlayer p) return new JValue(p.ID);
		if (v is Vector3 v3) return new JArray((double)v3.x, (double)v3.y, (double)v3.z);
		if (v is Quaternion q) return new JArray((double)q.x, (double)q.y, (double)q.z, (double)q.w);
		if (v is float f) return new JValue((double)f);
		if (t.IsArray)
		{
			var list = new JArray();
			foreach (object item in (Array)v) list.Add(Body(t.GetElementType(), item));
			return list;
		}
		if (v is IDictionary dict)
		{
			Type[] kv = t.GetGenericArguments();
			var list = new JArray();
			foreach (DictionaryEntry e in dict) list.Add(new JArray(Body(kv[0], e.Key), Body(kv[1], e.Value)));
			return list;
		}
		return new JValue(v);
	}

	static object Read(Type t, JToken j)
	{
		if (t == typeof(object)) return Unpack(j);
		if (j == null || j.Type == JTokenType.Null) return null;
		if (t == typeof(Hashtable)) return Table(j);
		if (t == typeof(PhotonPlayer)) return PhotonPlayer.Find((int)j);
		if (t == typeof(Vector3)) return new Vector3((float)j[0], (float)j[1], (float)j[2]);
		if (t == typeof(Quaternion)) return new Quaternion((float)j[0], (float)j[1], (float)j[2], (float)j[3]);
		if (t.IsArray)
		{
			var array = Array.CreateInstance(t.GetElementType(), j.Count());
			for (int i = 0; i < array.Length; i++) array.SetValue(Read(t.GetElementType(), j[i]), i);
			return array;
		}
		if (typeof(IDictionary).IsAssignableFrom(t))
		{
			Type[] kv = t.GetGenericArguments();
			var dict = (IDictionary)Activator.CreateInstance(t);
			foreach (JToken pair in j) dict[Read(kv[0], pair[0])] = Read(kv[1], pair[1]);
			return dict;
		}
		return j.ToObject(t);
	}
}
