using UnityEngine;
using System;
namespace WelroRo.Utils{
	internal static class TorlaraTime 
	{
		//http://stackoverflow.com/questions/249760/how-can-i-convert-a-unix-timestamp-to-datetime-and-vice-versa
		/// <summary>
		/// Date time to Unix time
		/// </summary>
		/// <returns>Unxi timestamp (Epoch)</returns>
		/// <param name="date"> DateTime </param>
		public static long ToUnixTime(DateTime date)
		{
			DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
			// Rounded to whole seconds. DateTime subtraction ignores Kind, so the input should
			// already be UTC.
			return Convert.ToInt64((date - epoch).TotalSeconds);
		}

		/// <summary>
		/// Unix time to DateTime
		/// </summary>
		/// <returns>DateTime</returns>
		/// <param name="unixTimeStamp">Unix time stamp (EPOCH).</param>
		public static DateTime ToHumanTime(string unixTimeStamp)
		{
			DateTime epoch = new DateTime( 1970 , 1 , 1 , 0 , 0 , 0 , DateTimeKind.Utc );
			// Takes milliseconds, unlike ToUnixTime which returns seconds. For example, "1000"
			// gives one second after the epoch.
			return epoch.AddMilliseconds(Convert.ToDouble(unixTimeStamp));
		}


		public  static bool IsDateInRange(DateTime now, DateTime lowerBound, DateTime upperBound)	
		{
			// Both bounds are exclusive.
			if(lowerBound < now && now < upperBound)
				return true;
			return false;
		}
	}
}
