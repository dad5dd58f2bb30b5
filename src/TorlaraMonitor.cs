/*
 * A Unity component that tracks level and session play time and the ad displays in the current
 * scene, and turns their lifetimes into per-level stats for the Torlara singleton. Each display
 * registers when created and again when destroyed. Once the destroy count matches the create
 * count, the destroy scenario decides whether to just record the level and reset, or also end the
 * session, with or without quitting. When no displays are registered, a pause or a quit broadcast
 * ends the session directly. A 10 Hz updater coroutine advances the timers and performs the actual
 * Application.Quit once the static quit flag is set.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

using WelroRo.Core;
using WelroRo.Display;
using WelroRo.Utils;
namespace WelroRo{
	internal class TorlaraMonitor : MonoBehaviour{
		#region Instance

		/// <summary>
		/// Static. GenerateLevelStats rebuilds it for each level, and it is then handed to
		/// Torlara.AddLevelStats.
		/// </summary>
		private static LevelStats levelStats;
		
		/// <summary>
		/// Null means no display has registered since start or the last reset; the pause and quit
		/// handlers test for this.
		/// </summary>
		private List<TorlaraAdDisplay> displaysRegistered;
		private List<TorlaraAdDisplayValues > adDisplayValues;
		
		int loadedLevel=0;
		float levelPlayDuration=0;
		float sessionDuration = 0; //Good to know the total session duration as well, for future due diligence 
		private Task updaterTask;
		private Task quitTimeoutTask;
		
		bool terminated = false;
		
		private bool subscribedToQuit = false;
		
		
		#region Singleton
		
		private static TorlaraMonitor instance = null;
		public static TorlaraMonitor Instance {
			get {
				if(instance == null) {
					// Reuses a monitor already in the scene before creating a new GameObject for
					// one.
					instance = (TorlaraMonitor) GameObject.FindObjectOfType(typeof(TorlaraMonitor));
					if(instance == null) {
						GameObject obj = new GameObject("torlaraMonitor");
						instance = obj.AddComponent<TorlaraMonitor>();
						
					}
				}
				return instance;
			}
		}
		
		public void Create ()
		{
			
		}
		#endregion
		#region Start-Stop

		void Start ()
		{
			Init ();
		}
		
		/// <summary>
		/// The object survives scene loads, and the quit event is subscribed only once even if Init
		/// runs again.
		/// </summary>
		void Init ()
		{
			DontDestroyOnLoad(this.gameObject);
			
			if (!subscribedToQuit) {
				EventExchange.OnGameQuit += HandleOnGameQuit;
				subscribedToQuit = true;
			}
			
			
			loadedLevel = Application.loadedLevel;
			StartUpdater();
		}
		void StartUpdater(){
			updaterTask = new Task(Updater(10f), false);
			updaterTask.Start();
		} 

		IEnumerator Updater(float frequency)
		{
			// At frequency 10, each tick adds 0.1 s to both timers, so the timers count ticks
			// rather than measured time.
			var duration = 1.0f/frequency; 
			while(true)
			{
				// The quit flag is checked before time is added, so the app exits on the first
				// tick after QuitASAP.
				if(quitASAP) {
					Application.Quit();
					yield break;
				}
				levelPlayDuration += duration;
				sessionDuration+=duration;
				yield return new WaitForSeconds(duration);
			}
		}
		
		void OnApplicationPause (bool pause)
		{			
			// When displays are registered, their destroy callbacks produce the stats instead.
			// terminated prevents a second session end.
			if (pause && !terminated && displaysRegistered==null)
			{
				TorlaraConsole.Log("No ad objects on scene");
				terminated = true;
				Torlara.Instance.OnSessionEnd(false);
			}
		}
		void HandleOnGameQuit(){
			// Mirrors the pause check: displays in the scene mean the destroy path will handle
			// quitting.
			if(terminated || displaysRegistered!=null){
				return;
			}
			TorlaraConsole.Log("No ad objects on scene");
			
			terminated = true;
			
			// If the app is still running after 3 seconds, this timer calls ForceQuit.
			new CoRoutine(QuitTimoutTask(), "QuitTimeout");
			Torlara.Instance.OnSessionEnd(true);
		}
		static bool quitASAP;
		internal static void QuitASAP ()
		{
			quitASAP = true;
		}

		#endregion
		#region Callbacks
		
		public void RegisterAdDisplayOnCreate (TorlaraAdDisplay display)
		{
			if(display == null)	return;
			
			//If register list is empty, initialize it.
			//Add the display to the global listing
			if (displaysRegistered == null) {
				displaysRegistered = new List<TorlaraAdDisplay>();
			}
			displaysRegistered.Add(display);
		}

		/// <summary>
		/// Captures the display's values at destroy time, so this list grows by one with each
		/// destroy.
		/// </summary>
		public void RegisterAdDisplayOnDestroy (TorlaraAdDisplay display, int destroyScenario)
		{
			if(adDisplayValues==null){
				adDisplayValues = new List<TorlaraAdDisplayValues>();
			}
			
			adDisplayValues.Add(TorlaraAdDisplayValues.FromTorlaraAdDisplay(display));		{
				if(CheckIfAllAdDisplaysDestroyed())
				{
					OnAllAdDisplaysDestroyed(destroyScenario);
				}
			}
		}
		bool CheckIfAllAdDisplaysDestroyed(){
			// Compares counts, not identities: with 3 registered displays, the third destroy makes
			// 3 == 3.
			return (displaysRegistered.Count == adDisplayValues.Count);
		}

		void OnAllAdDisplaysDestroyed (int destroyScenario)
		{
			
			// The level loaded at the moment the last display is destroyed becomes the stats'
			// levelId.
			loadedLevel = Application.loadedLevel;
			
			// Scenario 0 records the level and resets for the next one. Scenario 1 ends the
			// session without quitting and leaves terminated false. Scenario 2 sets terminated and
			// ends the session with a quit and a timeout.
			switch (destroyScenario) {
			case 0:
				TorlaraConsole.Log("Scene change/close");
				HandleOnSceneChange();
				break;
			case 1:
				TorlaraConsole.Log("Game in background.");
				HandleOnTermination(false);
				break;
			case 2:
				TorlaraConsole.Log("Level monitor quits");
				terminated = true;
				HandleOnTermination(true);
				break;
			default:
				break;
			}		   
		}
		void HandleOnSceneChange()
		{
			HandleCurrentLevelStats();
			ResetMonitor ();
		}

		void HandleOnTermination(bool doQuit)
		{
			if(doQuit)
				new CoRoutine(QuitTimoutTask(), "QuitTimeoutTimer");
			HandleCurrentLevelStats();
			InvokeMainTerminationRoutine(doQuit);
		}

		IEnumerator QuitTimoutTask ()
		{
			yield return new WaitForSeconds(3);
			Torlara.Instance.ForceQuit();
		}
		
		void HandleCurrentLevelStats ()
		{
			GenerateLevelStats ();
			SendLevelStatsToMain ();
		}
		void GenerateLevelStats ()
		{
			if(adDisplayValues == null) {
				return;
			}
			levelStats = new LevelStats ();
			
			for (int i=0;i < adDisplayValues.Count;i++) {
				
				// Null entries are logged and skipped, so their slots keep their default values.
				if(adDisplayValues[i] != null)
					levelStats.AddStatsFromDisplayLifetimeValues (adDisplayValues [i]);
				else
				{
					TorlaraConsole.Log("UNEXPECTED_ERROR : Ad display values not created. Is there no Torlara Ad display on the scene?");
				}
			
			}
			// Stamped after all slots are filled. levelPlayDuration holds the time since the last
			// reset.
			levelStats.currentTime = DateTime.UtcNow;
			levelStats.levelId = loadedLevel;
			levelStats.levelPlayDuration = levelPlayDuration;
		}
		void SendLevelStatsToMain ()
		{
			Torlara.Instance.AddLevelStats (levelStats);
		}
		void InvokeMainTerminationRoutine (bool doQuit)
		{
			Torlara.Instance.OnSessionEnd (doQuit);
		}
		public float SessionDuration{
			get{ return sessionDuration;}
		}
		#endregion
		#region Level-Reset
		/// <summary>
		/// The lists become null again, so the next scene's first display starts new lists.
		/// sessionDuration is not reset.
		/// </summary>
		void ResetMonitor ()
		{
			displaysRegistered.Clear();
			displaysRegistered = null;
			adDisplayValues.Clear();
			adDisplayValues = null;
			levelPlayDuration = 0;
		}
		#endregion
		#endregion
	}
}
