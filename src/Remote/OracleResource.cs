using System;
using System.Threading;

namespace WelroRo.Remote
{
    /// <summary>
    /// Holds the callback that receives the stats server's (oracle's) answer to a post.
    /// </summary>
    internal class OracleResponse
    {
        public Action<OracleResponseValues> responseValues;
    }

    internal class OracleResponseValues
    {
        public OracleResponseCase ResponseCase;
    }

    /// <summary>
    /// Posts session stats to oracle.
    /// </summary>
    internal class OracleResource
    {
        /// <summary>
        /// Posts on a thread of its own and calls back from there, never on the calling thread: a 2xx
        /// answer is Success, a time-out Timeout, anything else Fail.
        /// </summary>
        public void PostSessionInfoAsJSON(string json, OracleResponse response)
        {
            new Thread(() => {
                var answer = RemoteRequest.Send("POST", TorlaraRemoteGlossary.oracleApi, json);
                var values = new OracleResponseValues();
                if (answer.status >= 200 && answer.status < 300)
                    values.ResponseCase = OracleResponseCase.Success;
                else if (answer.timedOut)
                    values.ResponseCase = OracleResponseCase.Timeout;
                else
                    values.ResponseCase = OracleResponseCase.Fail;
                response.responseValues(values);
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Posts the sessions, each a JSON object, as one JSON array.
        /// </summary>
        public void PostSessionInfoAsJSONArray(string[] jsons, OracleResponse response)
        {
            PostSessionInfoAsJSON("[" + string.Join(",", jsons) + "]", response);
        }
    }
}
