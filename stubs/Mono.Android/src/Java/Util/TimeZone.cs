// Stands in for Java.Util.TimeZone: the device's default time zone, named by its IANA id as Java does.
using System;

namespace Java.Util
{
	public class TimeZone
	{
		TimeZone(string id)
		{
			ID = id;
		}

		public static TimeZone Default
		{
			get
			{
				var local = TimeZoneInfo.Local;
				string id;
				if (local.HasIanaId || !TimeZoneInfo.TryConvertWindowsIdToIanaId(local.Id, out id))
				{
					id = local.Id;
				}
				return new TimeZone(id);
			}
		}

		public string ID { get; }
	}
}
