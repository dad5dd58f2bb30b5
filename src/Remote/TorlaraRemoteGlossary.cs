using UnityEngine;

namespace WelroRo.Remote{
	/// <summary>
	/// Base addresses of the remote session and ad-delivery services.
	/// </summary>
	class TorlaraRemoteGlossary {
		public static string oracleApi = "http://adservice.example:8500/api/v4/sessions";
		public static string hermesApi = "http://adservice.example:8500/api/v4/hermes";
	}
}
