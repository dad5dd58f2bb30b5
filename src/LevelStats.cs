/*
 * Holds the statistics for one level: a time stamp, the level number, the play time and, for seven
 * ad slots, a campaign name and an accumulated view time. Each slot starts as "devAssignedTexture"
 * with 0 seconds. AddStatsFromDisplayLifetimeValues adds a display's time to its slot and rebuilds
 * every "name>seconds" figure. ToJSON then serialises the flat dictionary that ToDictionary builds
 * from these fields.
 */
using System;
using System.Collections.Generic;

using WelroRo.Display;
using WelroRo.Utils;
namespace WelroRo{
	internal class LevelStats{
		public DateTime currentTime;
		public int levelId;
		
		/// <summary>
		/// The three arrays are parallel and indexed by display id, so an id must fall in 0 to 6.
		/// </summary>
		public float[] adDisplayViewDurations;
		public string[] adDisplayCampaignNames;
		public string[] adDisplayFigures;

		public float levelPlayDuration;
		
		internal LevelStats ()
		{
			adDisplayViewDurations = new float[7];
			for (int i=0;i<adDisplayViewDurations.Length;i++) {
				adDisplayViewDurations[i]  = 0;
			}
			
			adDisplayCampaignNames = new string[7];
			
			for (int i=0;i<adDisplayCampaignNames.Length;i++) {
				adDisplayCampaignNames[i] = "devAssignedTexture";
			}
			adDisplayFigures = new string[7];
			for (int i=0;i<adDisplayFigures.Length;i++) {
				// Each figure therefore starts as "devAssignedTexture>0".
				adDisplayFigures[i] = adDisplayCampaignNames[i]+">"+adDisplayViewDurations[i];
			}
		}

		/// <summary>
		/// Array fields are assigned by reference, so this object and l share the same three
		/// arrays.
		/// </summary>
		internal LevelStats (LevelStats l)
		{
			currentTime = l.currentTime;
			levelId = l.levelId;
			adDisplayViewDurations = l.adDisplayViewDurations;
			adDisplayCampaignNames = l.adDisplayCampaignNames;
			adDisplayFigures = l.adDisplayFigures;
			levelPlayDuration = l.levelPlayDuration;
		}




		internal void  AddStatsFromDisplayLifetimeValues (TorlaraAdDisplayValues adDisplayValues)
		{
			// A display shown for zero time leaves its slot's name and time unchanged.
			if(adDisplayValues.displayDuration == 0)
				return;
			if(adDisplayValues.mode == TorlaraAdDisplayMode.TorlaraCampaign){
				adDisplayCampaignNames[adDisplayValues.id] = Torlara.Instance.GetTorlaraAdByIndex(adDisplayValues.id).CampaignName;
			}
			// The time is rounded to at most two decimals before it is added: 3.456 formats as
			// "3.46", parses back to 3.46 and joins the slot's running total.
			adDisplayViewDurations[adDisplayValues.id] += float.Parse(adDisplayValues.displayDuration.ToString("0.##"));
			// All seven figures are rebuilt, not only the slot that changed.
			for (int i=0;i<adDisplayViewDurations.Length;i++) {
				adDisplayFigures[i] = adDisplayCampaignNames[i]+">"+adDisplayViewDurations[i];
			}
		}


		public override string ToString()
		{
			return ToJSON();
		}
		
		internal string ToPrettyString()
		{
		      
			TorlaraConsole.Log(".ToStringPretty() not written yet. Returning .ToJSON()");
			return ToJSON();
		}

		internal string ToJSON(){
			return Utils.MiniJSON.Json.Serialize(ToDictionary());
		}

		private Dictionary<string,object> ToDictionary(){
			var d = new Dictionary<string, object>();
			// ToUnixTime rounds to whole seconds, so the millisecond stamp is always a multiple of
			// 1000.
			try{
				
				//TIME
				d.Add("DT_Stamp", (TorlaraTime.ToUnixTime(currentTime)*1000).ToString());
				d.Add("GPT", levelPlayDuration.ToString());
				d.Add ("LevelNumber", levelId.ToString());

				// The keys are one-based, running from t_PO_1 to t_PO_7.
				for (int i=0;i<adDisplayFigures.Length;i++) {
					d.Add("t_PO_"+(i+1),adDisplayFigures[i].ToString());
				}
				
				d.Add("sessionDuration", TorlaraMonitor.Instance.SessionDuration);
				
				return d;
			}
			catch{
			// Dictionary.Add throws on a repeated key. On any exception, the entries added so far
			// are returned.
			TorlaraConsole.ForceWarning("LevelStats.ToDictionary() failed and handled the expection. This message is harmless");
				return d;
			}
			
		}
		
	}
}
