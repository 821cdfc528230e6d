// Stand-in for the analytics service client (Analytics.AnalyticsAPI): instead of sending events to a service it
// logs each one through UnityEngine.Debug.Log as one line, "[Analytics] <event id> key=value key=value ...",
// with the fields in the order they were added. That line is how a test or a run sees the event.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Analytics
{
	public class AnalyticsEventData
	{
		internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

		public void Add(string key, string value)
		{
			fields.Add(new KeyValuePair<string, string>(key, value));
		}

		public void Add(string key, int value)
		{
			fields.Add(new KeyValuePair<string, string>(key, value.ToString(System.Globalization.CultureInfo.InvariantCulture)));
		}
	}

	public static class AnalyticsAPI
	{
		public static AnalyticsEventData GetEvent()
		{
			return new AnalyticsEventData();
		}

		public static void SendEvent(string eventId, AnalyticsEventData data)
		{
			StringBuilder line = new StringBuilder("[Analytics] ");
			line.Append(eventId);
			if (data != null)
			{
				foreach (KeyValuePair<string, string> field in data.fields)
				{
					line.Append(' ').Append(field.Key).Append('=').Append(field.Value);
				}
			}
			Debug.Log(line.ToString());
		}
	}
}
