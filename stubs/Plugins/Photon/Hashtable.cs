// Stand-in for ExitGames.Client.Photon (Photon's client library as PUN classic ships it): the Hashtable of custom
// properties (a missing key reads as null, foreach gives DictionaryEntry), OperationResponse and DebugLevel.
using System.Collections;
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
	public class Hashtable : Dictionary<object, object>
	{
		public new object this[object key]
		{
			get { object value; TryGetValue(key, out value); return value; }
			set { base[key] = value; }
		}

		public new IEnumerator<DictionaryEntry> GetEnumerator()
		{
			foreach (KeyValuePair<object, object> pair in (Dictionary<object, object>)this) yield return new DictionaryEntry(pair.Key, pair.Value);
		}

		public override string ToString()
		{
			var parts = new List<string>();
			foreach (DictionaryEntry e in this) parts.Add("(" + e.Key.GetType().Name + ")" + e.Key + "=" + (e.Value == null ? "null" : "(" + e.Value.GetType().Name + ")" + e.Value));
			return "{" + string.Join(", ", parts) + "}";
		}
	}

	public class OperationResponse
	{
	}

	public enum DebugLevel : byte { OFF = 0, ERROR = 1, WARNING = 2, INFO = 3, ALL = 5 }
}
