// Replacement for the Mono.Zeroconf library: a service's TXT record, as key=value items.
using System.Collections.Generic;

namespace Mono.Zeroconf
{
	public interface ITxtRecord
	{
		int Count { get; }

		TxtRecordItem GetItemAt (int index);
	}

	public class TxtRecord : ITxtRecord
	{
		readonly List<TxtRecordItem> items = new List<TxtRecordItem> ();

		// Each string is "key=value", or a bare "key" with an empty value.
		public TxtRecord (IEnumerable<string> strings)
		{
			foreach (var text in strings) {
				int equals = text.IndexOf ('=');
				items.Add (equals < 0 ? new TxtRecordItem (text, string.Empty) : new TxtRecordItem (text.Substring (0, equals), text.Substring (equals + 1)));
			}
		}

		public int Count => items.Count;

		public TxtRecordItem GetItemAt (int index)
		{
			return items [index];
		}
	}

	public class TxtRecordItem
	{
		public TxtRecordItem (string key, string valueString)
		{
			Key = key;
			ValueString = valueString;
		}

		public string Key { get; private set; }

		public string ValueString { get; private set; }
	}
}
