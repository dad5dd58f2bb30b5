/*
 * Abstract contract for turning stored session text into SessionInfo objects.
 */
using System;
using WelroRo.Core;
using WelroRo.Utils.MiniJSON;

namespace WelroRo.Local {
    [System.Obsolete]
    internal abstract class SessionStatsParser {
        abstract internal SessionInfo[] Deserialize(string content);
    }
}
