/*
 * Runs the SDK lifecycle through a lazily created singleton. Init builds the session info, a cache
 * object, the monitor and the local folders, then a download speed test picks the Offline,
 * LowBandwidth or HighBandwidth mode. The mode decides whether stored offline sessions are
 * uploaded and whether the campaign comes from the server or from saved files. During play, the
 * monitor hands each level's stats to AddLevelStats, which keeps sessionInfoJSON current. At
 * session end, OnSessionEnd writes logs and either saves the session to disk or uploads it, while
 * QuitGame, QuitASAP and the monitor's static quit flag coordinate the actual exit.
 */
using UnityEngine;
using System;
using System.Threading;


using WelroRo.Core;
using WelroRo.Utils;
using WelroRo.Local;
using WelroRo.NetSpeedTestTools;
using WelroRo.Ads;
using WelroRo.Remote;

namespace WelroRo
{
	/// <summary>
	/// Static event hub. TorlaraAdDownloaded and QuitGame raise their events only when something
	/// has subscribed, and do nothing otherwise.
	/// </summary>
	internal class EventExchange
	{
		
		public delegate void TorlaraAdDownloadHandler(TorlaraAd ad);
		public static event TorlaraAdDownloadHandler OnTorlaraAdDownloaded;
		public static void TorlaraAdDownloaded (TorlaraAd ad){
			if (OnTorlaraAdDownloaded != null)
				OnTorlaraAdDownloaded(ad);
		}

		public delegate void GameQuitHandler();
		public static event GameQuitHandler OnGameQuit;
		public static void QuitGame(){
			if (OnGameQuit != null)
				OnGameQuit();
		}
	}

	public class Torlara
	{
		#region STATIC

		private static string sdkVersion = "4.2.1p1";
		private static string contactEmail = "info@vendor.example";
		private static string githubURL = "http://www.vendor.example";

		private string gameID; 
		
		/// <summary>
		/// Static guard, so a second Init call only logs and returns.
		/// </summary>
		private static bool isInit = false;

        /// <summary>
        /// isQuitting makes repeat QuitGame calls return while a quit is under way. isDone is set
        /// by QuitASAP once termination work has run, so later QuitGame calls exit at once.
        /// </summary>
        private static bool isQuitting = false;
        private static bool isDone = false;
		#endregion

		#region INSTANCE
		/// <summary>
		/// The measured speed must be strictly above this value to count as high bandwidth; exactly
		/// 0.192 counts as low.
		/// </summary>
		float minNetSpeedRequired = 0.192f; //mbps
		TorlaraMode torlaraMode;
		TorlaraCampaign campaign;

		/// <summary>
		/// Created by Init. AddLevelStats and the save paths read it, so Init must run first.
		/// </summary>
		private static SessionInfo sessionInfo;
		
		/// <summary>
		/// Rebuilt on every AddLevelStats call. It stays null until the first level's stats arrive,
		/// and the session-end upload checks for that.
		/// </summary>
		private string sessionInfoJSON;
		
		private NetSpeedTestResource netSpeedTestResource;
		private OracleResource oracleResource;
		private HermesExecutor hermesExecutor;
		
		/// <summary>
		/// Set only when OnSessionEnd takes the upload path.
		/// </summary>
		private Thread sessionUploadThread;
		
		private bool hasCampaign = false;
		
		private static Torlara instance;
		/// <summary>
		/// Created on first access, but its Init must still be called before the other members are
		/// used.
		/// </summary>
		public static Torlara Instance {
			get {
				if (instance == null) {
					instance = new Torlara();
				}
				return instance;
			}
		}
		#endregion

		#region INIT

		/// <summary>
		/// Session info is created first because later level stats are added to it. The speed test
		/// runs last, and its callback sets the mode and starts campaign loading.
		/// </summary>
		public void Init (string  gameID) {
			
			if (isInit) {
				TorlaraConsole.Log ("Torlara already initialized");
				return;
			}
			
			isInit = true;
			this.gameID = gameID;
            // With this false, Unity stops running the app while it is in the background.
            Application.runInBackground = false;
			// The mode stays Unknown until the speed test callback sets it. QuitGame relies on
			// this to tell whether the test has concluded.
			torlaraMode = TorlaraMode.Unknown;
			
			TorlaraConsole.Log ("Torlara Inititializing with ID "+gameID+". The SDK version is "+sdkVersion);
			#region SESSION_INFO
			{
				CreateSessionInfo();
			}
			

			#endregion
			#region CACHE

			{
				CreateTorlaraCache();
			}
			#endregion 
			#region TorlaraMonitor

			{
				CreateTorlaraMonitor();
			}
			#endregion
			#region LOCAL_STORAGE
			{
				EnsureLocalDirectoryStructure ();
			}
			#endregion
			
			#region SPEED_TEST
			{
				DetermineDownloadSpeed();
			}
			#endregion
			
		}
		
		
		#region SESSION_INFO

		void CreateSessionInfo ()
		{
			sessionInfo = new SessionInfo(gameID);
		}
		#endregion
		#region CACHE
		void CreateTorlaraCache ()
		{
			GameObject objCache = new GameObject("TorlaraCache");
			objCache.AddComponent<TorlaraCache> ();
		}
		#endregion
		#region TorlaraMonitor
		void CreateTorlaraMonitor()
		{
			TorlaraMonitor.Instance.Create ();
		}
		#endregion
		#region LOCAL_STORAGE
		void EnsureLocalDirectoryStructure ()
		{
			TorlaraLocalPaths.EnsureLocalStructure(gameID);
		}
		#endregion

		#region Speed Test

		void DetermineDownloadSpeed ()
		{
			netSpeedTestResource = new NetSpeedTestResource();
			// A failed test means Offline. Otherwise 0.5 Mbps is above 0.192 and gives
			// HighBandwidth, while 0.1 gives LowBandwidth.
			netSpeedTestResource.RunSpeedTest (NetSpeedTestOptions.Default (), new SpeedTestResult () {
				resultValues = (result) => {
					
					
					if (!result.success) {
						ConcludeDeviceOffline();
						return;
					}
					if (result.speedInMbps > minNetSpeedRequired) {
						ConcludeHighBandwidth();
						return;
					}
					ConcludeLowBandwidth ();
					return;
				}
			});
		}
		/// <summary>
		/// Offline mode does not sync stored sessions; it only tries the saved campaign files.
		/// </summary>
		void ConcludeDeviceOffline(){
			torlaraMode = TorlaraMode.Offline;

			AttemptReadingSavedCampaign();
		}
		void ConcludeLowBandwidth(){
			torlaraMode = TorlaraMode.LowBandwidth;
			
			SyncOfflineSessionStats ();
			
			AttemptReadingSavedCampaign();//If previeosly saved campaign exists, use that instead
		}
		/// <summary>
		/// Only high bandwidth asks the server for campaigns. Both online modes first upload stored
		/// sessions.
		/// </summary>
		void ConcludeHighBandwidth(){
			torlaraMode = TorlaraMode.HighBandwidth;
			
			SyncOfflineSessionStats();
			
			RequestAdCampaigns();
		}
		#endregion

		#region Session Stats Sync
		void SyncOfflineSessionStats ()
		{
			ParseOfflineStats ();
		}
		/// <summary>
		/// Only a successful parse leads to an upload. A missing, corrupted or unreadable file is
		/// just logged.
		/// </summary>
		void ParseOfflineStats ()
		{
			Offline.GetOfflineSessionContent(new SessionStatsParsingResult(){
				resultValues = (result)=>{
					
					switch (result.resultCase) {
					case SessionStatsParsingResultCase.FileParsingSuccess:
						UploadOfflineSessionInfo (result.content);
						break;
					case SessionStatsParsingResultCase.FileNotFound:
						TorlaraConsole.Log ("No previously stored session info");
						break;
					case SessionStatsParsingResultCase.FileCorrupted:
					TorlaraConsole.Log ("Offline sessions file corrupted");
						break;
					case SessionStatsParsingResultCase.FileReadFailed:
					TorlaraConsole.Log ("Offline sessions file read failed");
						break;
					}
				}
			});
		}
		void UploadOfflineSessionInfo(string[] offlineSessions){
			TorlaraConsole.Log("Uploading offline game stats...");
			
			var sessionsToPost = new string[offlineSessions.Length-1];//We dont push the last one as its the running session
			for (int i = 0; i < offlineSessions.Length-1; i++) {
				sessionsToPost[i] = offlineSessions[i];
			}
			
			
			var resource = new OracleResource();
			// The offline file is deleted only on success, so after a failure the sessions stay on
			// disk for the next session's sync.
			resource.PostSessionInfoAsJSONArray(sessionsToPost, new OracleResponse(){
				responseValues = (values) => {
					if (values.ResponseCase == OracleResponseCase.Success){
						TorlaraConsole.Log ("Offline session info upload attempt completed.");
						Offline.DeleteOfflineSessioInfo();
					}
					else{
						TorlaraConsole.Log ("Offline session info upload failed. Will try again next session.");
					}
				}
			});
		}

		#endregion
		
		#region AD_SERVER
		void RequestAdCampaigns ()
		{
			hermesExecutor = new HermesExecutor();

			var startTime = DateTime.UtcNow;//This is being done to measure how fast the call is being done
			TorlaraConsole.Log("Requesting ad list...");
			// Sends the game id, the device identifier and the ecosystem data. The callback
			// handles Success and NoInventory; any other response case does nothing.
			hermesExecutor.GetAdResponseAsJSON(gameID, Ecosystem.GetDeviceIdentifier(), Ecosystem.GetAllAsString(false), new HermesResponse() {
				responseValues = values => {

				
					if (values.ResponseCase == HermesResponseCase.Success){
						TorlaraConsole.Log ("Server responded to ad request."+values.JSONResponse);
						TorlaraConsole.Log("Server response time : "+ (DateTime.UtcNow - startTime).TotalMilliseconds + " ms");

						campaign = TorlaraCampaign.FromJSON (values.JSONResponse);
						// The parsed campaign is used only when HandleInconsistencyIssues returns
						// true. In that case the campaign directory is emptied before the download
						// starts.
						if (campaign.HandleInconsistencyIssues ()) {
							TorlaraCampaign.EmptyCampaignDirectory ();
							hasCampaign = true;

							var download = new TorlaraCampaignDownloadResource();
							download.DownloadCampaign(campaign);
						}

					}
					else if (values.ResponseCase == HermesResponseCase.NoInventory) {
						TorlaraConsole.Log (values.JSONResponse);
						TorlaraConsole.Error ("Server responded with no inventory.");
						//No campaign to show and/or no offline campaign to show
						AttemptReadingSavedCampaign();
						return;
					}
				}
			});
		}
		#endregion

		#region Offline

		/// <summary>
		/// Fallback shared by the offline, low-bandwidth and no-inventory cases. Unlike the server
		/// path, it calls DetermineCampaignStatus and does not empty the campaign directory before
		/// downloading.
		/// </summary>
		void AttemptReadingSavedCampaign ()
		{
			TorlaraConsole.Log("Checking for offline stored campaigns");
			campaign = TorlaraCampaign.FromDownloadedFiles();
			if(campaign.IsEmpty)
			{
				TorlaraConsole.Error("No offline campaigns found!");
				return;
			}
			if (campaign.HandleInconsistencyIssues ())
			{
				campaign.DetermineCampaignStatus();
				hasCampaign = true;
				
				//Begin campaign download
				var download = new TorlaraCampaignDownloadResource();
				download.DownloadCampaign(campaign);
			}
		}
		#endregion
		#region Stubs
		/// <summary>
		/// Loads a campaign from stub files. After the consistency check it follows the server
		/// path: empty the directory, set hasCampaign, then download.
		/// </summary>
		void AttemptStubCampaign()
		{
			campaign = TorlaraCampaign.FromServerStub();
			if(campaign.IsEmpty)
			{
				TorlaraConsole.Error("No stubs stored. Add some stub images under <torlaraDirecitory>/stubServer in the server friendly format");
				return;
			}
			if (campaign.HandleInconsistencyIssues ())
			{
				//Begin campaign download
				TorlaraCampaign.EmptyCampaignDirectory ();
				hasCampaign = true;
				var download = new TorlaraCampaignDownloadResource();
				download.DownloadCampaign(campaign);
			}
		}
		#endregion
		#endregion //INIT


		#region SERVING

		#region ON SESSION END

		/// <summary>
		/// Logs are written first in every mode. Offline mode saves to disk only when at least one
		/// level's stats exist, then quits. Every other mode, Unknown included, runs the upload on
		/// a new thread, and that upload's callback handles quitting.
		/// </summary>
		internal void OnSessionEnd (bool doQuit)
		{
			WriteLogsToDisk ();
			if (torlaraMode == TorlaraMode.Offline) {
				if (sessionInfo.levelStats.Count > 0)
				{
					SaveSessionInfoOnSessionEnd ();
				}
				QuitASAP(doQuit);
			} else {
				sessionUploadThread = new Thread (()=>{
					UploadSessionInfoOnSessionEnd(doQuit);
				});
				sessionUploadThread.Start ();
			}

		}

		void SaveSessionInfoOnSessionEnd ()
		{
			SaveSessionInfo();
			TorlaraConsole.Log("Session info write success");
		}

		void UploadSessionInfoOnSessionEnd (bool doQuit)
		{		
			// This is empty when AddLevelStats never ran, so there is nothing to send; quitting
			// still goes ahead.
			if(string.IsNullOrEmpty(sessionInfoJSON))
			{
				TorlaraConsole.ForceWarning("SessionInfoJSON was empty or null. Did you not show any ads at all?");
				QuitASAP(doQuit);
				return;
			}

			TorlaraConsole.Log("Uploading current session info to the server...");

			var resource = new OracleResource();
			// On success, the upload thread is ended and its reference cleared. On failure, the
			// session is saved to disk so a later online session can upload it. In both cases
			// QuitASAP(doQuit) runs afterwards.
			resource.PostSessionInfoAsJSON(sessionInfoJSON, new OracleResponse(){
				responseValues = (values) => {
                    if (values.ResponseCase == OracleResponseCase.Success){
						TorlaraConsole.Log ("Current session info upload attempt successful.");
                        if (sessionUploadThread != null)
                        {
                            sessionUploadThread.Abort();
                            sessionUploadThread.Join();
                            sessionUploadThread = null;
                        }
					}
					else{
						TorlaraConsole.Log("Failed to upload session data");
						SaveSessionInfo ();
					}
					QuitASAP(doQuit);
				}
			});
		}
		
		static void WriteLogsToDisk ()
		{
			TorlaraConsole.Log("Writing logs");
			Offline.WriteLogs();
		}
		static void SaveSessionInfo()
		{
			TorlaraConsole.Log("Writing session info");
			Offline.WriteSessionInfoOffline(sessionInfo);
		}
		#endregion

		internal void AddLevelStats (LevelStats levelStats)
		{
			//sessionInfo is available, cause it should be created when the SDK singleton itself is created at Init()
			sessionInfo.levelStats.Add (levelStats);
			// Serialised after every addition, so sessionInfoJSON is ready whenever the session
			// ends.
			sessionInfoJSON = sessionInfo.ToJSON ();
		}

		/// <summary>
		/// Returns null when there is no campaign or the index is at or past the end; with 3 ads,
		/// index 3 gives null.
		/// </summary>
		internal TorlaraAd GetTorlaraAdByIndex (int index)
		{
			if (campaign != null && campaign.TorlaraAds.Length>index) {				
				return campaign.TorlaraAds[index];
			}
			return null;
		}
		
		internal static bool IsInit {
			get {
				return isInit;
			}
		}
		/// <summary>
		/// Public exit point. Once termination has finished (isDone), it exits straight away, and a
		/// repeat call during a quit just returns. With a known mode, it broadcasts OnGameQuit so
		/// the monitor runs its own end-of-session path. With the mode still Unknown, it saves the
		/// logs and session info itself and exits.
		/// </summary>
		public static void QuitGame(){


            if (isDone)
            {
                TorlaraMonitor.QuitASAP();
                return;
            }

            if (isQuitting) {
                return;
            }
            isQuitting = true;

			if(Instance.torlaraMode != TorlaraMode.Unknown)
			{
				TorlaraConsole.Log("Broadcasting quit");
				EventExchange.QuitGame();
			}
			else{
				WriteLogsToDisk ();
				SaveSessionInfo ();

				TorlaraMonitor.QuitASAP ();
			}
		}
		/// <summary>
		/// Called by the monitor's three-second timeout. It saves the session info and exits
		/// without waiting for any upload.
		/// </summary>
		internal void ForceQuit ()
		{
			TorlaraConsole.ForceWarning("Force quitting");
			SaveSessionInfo();
			TorlaraMonitor.QuitASAP();
		}
		/// <summary>
		/// Every call marks termination as done. Only with doQuit does it clear isQuitting and set
		/// the monitor's quit flag, which the monitor's updater acts on at its next 0.1 s tick.
		/// </summary>
		internal void QuitASAP (bool doQuit)
		{
            isDone = true;
			if (doQuit) {
				TorlaraConsole.Log("Torlara termination finished. Quitting application...");
				isQuitting = false;
				TorlaraMonitor.QuitASAP();
			}
		}
		
		#region Getters
		public static string SDKVersion {
			get {
				return sdkVersion;
			}
		}
		
		public static string ContactEmail {
			get {
				return contactEmail;
			}
		}
		
		internal TorlaraCampaign Campaign {
			get {
				return campaign;
			}
		}
		
		internal bool HasCampaign {
			get {
				return hasCampaign;
			}
		}
		
		public static string GithubURL {
			get {
				return githubURL;
			}
		}
		#endregion
		#endregion		
	}

}
