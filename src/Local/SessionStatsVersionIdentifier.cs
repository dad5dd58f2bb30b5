/*
 * Tells the two stored session formats apart by whether the text contains '|'.
 */
using System;
namespace WelroRo.Local {
    internal class SessionStatsVersionIdentifier {
        public static SessionStatsVersion IdentifyVersion(string statsString) {
            // Any '|' splits the text into more than one part and means Legacy. Text without it,
            // including an empty string, is treated as V4_0, so this method never returns Unknown.
            string[] legacySplit = statsString.Split('|');
            if (legacySplit.Length > 1) {
                return SessionStatsVersion.Legacy;
            }
            return SessionStatsVersion.V4_0;
        }
    }

    internal enum SessionStatsVersion {
        Legacy, V4_0, Unknown
    }

    internal enum SessionStatsParsingResultCase {
        FileParsingSuccess,
        FileReadFailed,
        FileNotFound,
        FileCorrupted
    }
}
