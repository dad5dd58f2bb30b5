using UnityEngine;

namespace WelroRo.Remote{
	/// <summary>
	/// Base addresses of the remote session and ad-delivery services.
	/// </summary>
	class TorlaraRemoteGlossary {
		// TORLARA_SERVER points the SDK at another server, such as the ad-service stand-in.
		static string server = System.Environment.GetEnvironmentVariable("TORLARA_SERVER") ?? "http://adservice.example:8500";
		public static string oracleApi = server + "/api/v4/sessions";
		public static string hermesApi = server + "/api/v4/hermes";
		public static string speedTestApi = server + "/api/v4/speedtest";
	}
}
