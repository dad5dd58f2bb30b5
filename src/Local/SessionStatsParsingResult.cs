/*
 * Defines the callback holder and the result payload used when reading the offline sessions file.
 * A caller assigns a handler to resultValues, and the reader calls it with a
 * SessionStatsParsingResultValues built by one of the static factories. Success results carry the
 * detected format version and one string per session.
 */
using System;
namespace WelroRo.Local {
    internal class SessionStatsParsingResult {
        /// <summary>
        /// Must be assigned before the holder is passed to Offline.GetOfflineSessionContent,
        /// because that method invokes it directly.
        /// </summary>
        public Action<SessionStatsParsingResultValues> resultValues;
    }

    internal class SessionStatsParsingResultValues {
        public SessionStatsVersion version;
        public SessionStatsParsingResultCase resultCase;
        public String[] content;

        /// <summary>
        /// Wraps one string in a one-element array, so consumers always read content as an array.
        /// </summary>
        public static SessionStatsParsingResultValues CreateFrom(SessionStatsVersion version, string content) {
            SessionStatsParsingResultValues values = new SessionStatsParsingResultValues();
            values.resultCase = SessionStatsParsingResultCase.FileParsingSuccess;
            values.version = version;
            values.content = new string[1] { content };
            return values;
        }

        public static SessionStatsParsingResultValues CreateFrom(SessionStatsVersion version, string[] content) {
            return new SessionStatsParsingResultValues() { resultCase = SessionStatsParsingResultCase.FileParsingSuccess, version = version, content = content };
        }

        /// <summary>
        /// The failure factories set content to null and version to Unknown, so check resultCase
        /// before using content.
        /// </summary>
        public static SessionStatsParsingResultValues ReadFailure() {
            return new SessionStatsParsingResultValues() { content = null, version = SessionStatsVersion.Unknown, resultCase = SessionStatsParsingResultCase.FileReadFailed };
        }
        public static SessionStatsParsingResultValues FileNotFound() {
            return new SessionStatsParsingResultValues() { content = null, version = SessionStatsVersion.Unknown, resultCase = SessionStatsParsingResultCase.FileNotFound };
        }

        public static SessionStatsParsingResultValues FileCorrupted() {
            return new SessionStatsParsingResultValues() { content = null, version = SessionStatsVersion.Unknown, resultCase = SessionStatsParsingResultCase.FileCorrupted };
        }
    }
}
