using System;
using System.Text;
using UnityEngine;
using WelroRo.Utils;

namespace WelroRo {
	/// <summary>
	/// Every message is buffered in memory whatever the enabled flag says, so the full log can be
	/// written out at session end.
	/// </summary>
	public class TorlaraConsole {
		
		static StringBuilder stringBuilder;
		
		/// <summary>
		/// Enable Logging display
		/// </summary>
		public static void Enable ()
		{
			showConsole = true;
			EnsureBuilder ();
		}

		/// <summary>
		/// Disables Logging Display
		/// </summary>
		public static void Disable ()
		{
			showConsole = false;
		}
		
		private static bool showConsole;
		
		/// <summary>
		/// Logs the message, if Logging Display is enabled.
		/// </summary>
		/// <param name="message">Message.</param>
		/// 
		internal static void Log (string message)
		{
			// Buffered before the flag check, so disabled output is still kept.
			AddToBuilder (message);
			if(!showConsole)
			{
				return;
			}
			Debug.Log("TORLARA> "+message);
		}
		
		/// <summary>
		/// Logs the message even if Logging Display is disabled.
		/// </summary>
		/// <param name="message">Message.</param>
		internal static void ForceLog(string message){
			AddToBuilder (message);
			Debug.Log("TORLARA>  "+message);
		}
		
		/// <summary>
		/// Logs warning, if Logging Display enabled
		/// </summary>
		/// <param name="message">Message.</param>
		internal static void Warning(string message){
			AddToBuilder (message);
			if(!showConsole)
			{
				return;
			}
			Debug.LogWarning("TORLARA> "+message);
		}
		
		/// <summary>
		/// Logs warning even if Logging display is disabled.
		/// </summary>
		/// <param name="message">Message.</param>
		internal static void ForceWarning(string message){
			AddToBuilder (message);
			// Unlike Log and Warning, this and Error print without the TORLARA> prefix.
			Debug.LogWarning(message);
		}

		/// <summary>
		/// Logs an error.
		/// </summary>
		/// <param name="message">Message.</param>
		internal static void Error(string message){
			AddToBuilder (message);
			Debug.LogError(message);
		}
		
		/// <summary>
		/// Adds to builder.
		/// </summary>
		/// <param name="s">S.</param>
		static void AddToBuilder (string s)
		{
			EnsureBuilder ();
			
			stringBuilder.Append (s);
			stringBuilder.Append ('\n');
		}
		
		/// <summary>
		/// Checks if the <see cref="stringBuilder"/> is initialized.
		/// </summary>
		static void EnsureBuilder ()
		{
			if (stringBuilder == null) {
				stringBuilder = new StringBuilder ();
			}
		}
		
		static void  AddEndMarker()
		{
			// Each GetBuilderContents call appends another marker, so repeated calls grow the
			// buffer.
			stringBuilder.Append("***TORLARA_SESSION_ENDED AT "+DateTime.UtcNow.ToString()+"***");
		}
		
		/// <summary>
		/// Gets the builder contents.
		/// </summary>
		/// <returns>The builder contents.</returns>
		public static string GetBuilderContents(){
			AddEndMarker();
			return stringBuilder.ToString();
		}
		#region Deprecated
		
		[Obsolete]
		public static void DoAppendTimeStamp ()
		{
		}
		
		[Obsolete()]
		public static void DontAppentTimeStamp ()
		{
		}
		
		/// <summary>
		/// Sets the production mode. If its set to true, there will be no logs, if false, there will be logging.
		/// </summary>
		/// <param name="status">If set to <c>true</c> there will be no logging display on production builds.</param>
		[Obsolete()]
		public static void SetProductionMode(bool status)	{
			// true hides console output, but messages are still buffered.
			showConsole= !status;
		}
		#endregion
	}
}
