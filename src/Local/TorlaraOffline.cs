/*
 * Reads and writes the offline sessions file at TorlaraLocalPaths.dataPath and appends to the log
 * file. WriteSessionInfoOffline appends one JSON object per line. GetOfflineSessionContent later
 * reads the whole file, detects its format and passes the sessions to the caller's callback as
 * strings. DeleteOfflineSessioInfo removes the file once it is no longer needed.
 */
using WelroRo.Utils.MiniJSON;
using System.Collections.Generic;
using System.IO;
namespace WelroRo.Local {

    internal class LegacySessionStatsParser {
        /// <summary>
        /// Produces one SessionInfo for each non-empty line, so 'a\n\nb' yields two.
        /// </summary>
        public static SessionInfo[] Deserialize(string content) {
            string[] sessionsString = content.Split('\n');
            List<SessionInfo> finalSessionInfos = new List<SessionInfo>();
            for (int i = 0; i < sessionsString.Length; i++) {
                if (sessionsString[i] != "" && sessionsString[i] != null) {
                    finalSessionInfos.Add(new SessionInfo());
                }
            }

            return finalSessionInfos.ToArray();
        }
    }

    internal class V4SessionStatsParser {
        [System.Obsolete]
        internal static SessionInfo[] Deserialize(string content) {
            string[] sessionsString = content.Split('|');
            List<SessionInfo> finalSessionInfos = new List<SessionInfo>();

            for (int i = 0; i < sessionsString.Length; i++) {
                finalSessionInfos.Add((SessionInfo)Json.Deserialize(sessionsString[i]));
            }

            return finalSessionInfos.ToArray();
        }
    }

    internal class Offline {

        /// <summary>
        /// Reports FileNotFound when dataPath is missing and ReadFailure when anything in the try
        /// block throws. Otherwise it reports a success with one string per session. Because the
        /// callback runs inside the try, an exception thrown by the callback itself leads to a
        /// second call carrying ReadFailure.
        /// </summary>
        public static void GetOfflineSessionContent(SessionStatsParsingResult resultCallback) {
            string path = TorlaraLocalPaths.dataPath;
            if (File.Exists(path)) {
                try {
                    string contents = File.ReadAllText(path);

                    SessionStatsVersion version = SessionStatsVersionIdentifier.IdentifyVersion(contents);

                    // Legacy sessions are re-encoded through ToDictionary, so the caller gets JSON
                    // strings just as in the V4 branch.
                    if (version == SessionStatsVersion.Legacy) {
                        TorlaraConsole.Log("Legacy format found in offline sessions file");
                        SessionInfo[] sessionsOfLegacyFormat = LegacySessionStatsParser.Deserialize(contents);
                        List<string> sessionInfoString = new List<string>();
                        for (int i = 0; i < sessionsOfLegacyFormat.Length; i++) {
                            sessionInfoString.Add(Json.Serialize(sessionsOfLegacyFormat[i].ToDictionary()));
                        }
                        resultCallback.resultValues.Invoke(SessionStatsParsingResultValues.CreateFrom(version, sessionInfoString.ToArray()));
                    }
                    else if (version == SessionStatsVersion.V4_0) {
                        // Each V4 line is one JSON object written by WriteSessionInfoOffline. The
                        // trailing newline leaves an empty last entry: 'A\nB\n' gives 'A', 'B' and
                        // ''.
                        string[] sessionsString = contents.Split('\n');
                        resultCallback.resultValues.Invoke(SessionStatsParsingResultValues.CreateFrom(version, sessionsString));
                    }
                    else {
                        resultCallback.resultValues.Invoke(SessionStatsParsingResultValues.FileCorrupted());
                    }
                }
                catch {
                    resultCallback.resultValues.Invoke(SessionStatsParsingResultValues.ReadFailure());
                }
            }
            else {
                resultCallback.resultValues.Invoke(SessionStatsParsingResultValues.FileNotFound());
            }
        }

        internal static void WriteSessionInfoOffline(SessionInfo sessionInfo) {
            TorlaraConsole.Log(sessionInfo.ToJSON());
            // Creates the file if it does not exist. File.AppendAllText throws
            // DirectoryNotFoundException when the prophet folder is missing, so
            // EnsureLocalStructure must run first.
            File.AppendAllText(TorlaraLocalPaths.dataPath, sessionInfo.ToJSON() + "\n");
        }

        internal static void WriteLogs() {
            // Appends the console's whole buffer on every call.
            File.AppendAllText(TorlaraLocalPaths.logPath, TorlaraConsole.GetBuilderContents());
        }

        internal static void DeleteOfflineSessioInfo() {
            // After deletion, the next read reports FileNotFound.
            if (File.Exists(TorlaraLocalPaths.dataPath)) {
                File.Delete(TorlaraLocalPaths.dataPath);
            }
        }
    }
}
