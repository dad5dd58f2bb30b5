/*
 * Holds the device details and per-level statistics for one play session, and turns them into a
 * dictionary or a JSON string. ToDictionary fixes the outgoing key names, and ToJSON serialises
 * that dictionary with MiniJSON. The same dictionary form is used both for JSON output and when
 * re-encoding legacy offline sessions.
 */
using System.Collections.Generic;
using System;
using WelroRo.Core;
using WelroRo.Utils.MiniJSON;
using System.Text;

namespace WelroRo.Local {
    [Serializable]
    internal class SessionInfo {
        String gameID;
        /// <summary>
        /// pluginVersion and netSpeedInMbps appear in ToString but are not added by ToDictionary,
        /// so they never reach the JSON.
        /// </summary>
        public string pluginVersion = "unused";
        public string netSpeedInMbps = "unused";
        public string identifier;
        public string googleAdID;
        public string deviceLanguage;
        public string deviceType;
        public string deviceModel;
        public string os;
        public List<LevelStats> levelStats;

        /// <summary>
        /// levelStats stays null here; only the gameID constructor creates the list.
        /// </summary>
        internal SessionInfo() {

        }

        /// <summary>
        /// Shares the source's levelStats list instead of copying it, so changes to one session's
        /// stats show up in the other. pluginVersion and netSpeedInMbps are not copied and go back
        /// to their initial values.
        /// </summary>
        internal SessionInfo(SessionInfo s) {
            this.gameID = s.gameID;
            this.identifier = s.identifier;
            this.googleAdID = s.googleAdID;
            this.deviceLanguage = s.deviceLanguage;
            this.deviceType = s.deviceType;
            this.deviceModel = s.deviceModel;
            this.os = s.os;
            this.levelStats = s.levelStats;
        }

        internal SessionInfo(string gameID) {
            this.gameID = gameID;
            this.levelStats = new List<LevelStats>();
        }
        /// <summary>
        /// Labels and values are joined with no separators between fields.
        /// </summary>
        public override string ToString() {
            StringBuilder stringBuilder =
            new StringBuilder()
            .Append("Identifier : ")
            .Append(identifier)
            .Append("Google Ad ID : ")
            .Append(googleAdID)
            .Append("Device Language : ")
            .Append(deviceLanguage)
            .Append("Device Type : ")
            .Append(deviceType)
            .Append("Device Model : ")
            .Append(deviceModel)
            .Append("OS : ")
            .Append(os);
            for (int i = 0; i < levelStats.Count; i++) {
                stringBuilder.Append("Level Stats : " + levelStats[i].ToString() + " ");
            }
            stringBuilder.Append("Plugin Version" + pluginVersion);
            stringBuilder.Append("Net Speed in mbps" + netSpeedInMbps);
            return stringBuilder.ToString();
        }

        public string ToJSON() {
            return Json.Serialize(ToDictionary());
        }

        /// <summary>
        /// These key names are the output format: identifier is written as 'IMEI' and levelStats as
        /// 'sessions'. Each key is added once, so Dictionary.Add never sees a duplicate.
        /// </summary>
        public Dictionary<string, object> ToDictionary() {
            Dictionary<string, object> dictionary = new Dictionary<string, object>();
            dictionary.Add("IMEI", identifier);
            dictionary.Add("Game_ID", gameID);
            dictionary.Add("googleId", googleAdID);
            dictionary.Add("deviceLanguage", deviceLanguage);
            dictionary.Add("Device_Type", deviceType);
            dictionary.Add("Device_Model", deviceModel);
            dictionary.Add("OS", os);
            dictionary.Add("sessions", levelStats);
            return dictionary;
        }
    }
}
