using System;
using System.Text;
using System.Threading;

namespace WelroRo.Remote
{
    /// <summary>
    /// Holds the callback that receives hermes's answer to an ad request.
    /// </summary>
    internal class HermesResponse
    {
        public Action<HermesResponseValues> responseValues;
    }

    internal class HermesResponseValues
    {
        public HermesResponseCase ResponseCase;
        public string JSONResponse;
    }

    /// <summary>
    /// Asks the ad server (hermes) for the ads to show.
    /// </summary>
    internal class HermesExecutor
    {
        /// <summary>
        /// Asks on a thread of its own and calls back from there: 200 is Success with the body, 204
        /// NoInventory, a time-out Timeout, anything else Fail.
        /// </summary>
        public void GetAdResponseAsJSON(string gameID, string deviceID, string ecosystem, HermesResponse response)
        {
            var url = TorlaraRemoteGlossary.hermesApi + "?gameId=" + Uri.EscapeDataString(gameID)
                + "&deviceId=" + Uri.EscapeDataString(deviceID) + "&ecosystem=" + Uri.EscapeDataString(ecosystem);
            new Thread(() => {
                var answer = RemoteRequest.Send("GET", url, null);
                var values = new HermesResponseValues();
                values.JSONResponse = answer.body == null ? "" : Encoding.UTF8.GetString(answer.body);
                if (answer.status == 200)
                    values.ResponseCase = HermesResponseCase.Success;
                else if (answer.status == 204)
                    values.ResponseCase = HermesResponseCase.NoInventory;
                else if (answer.timedOut)
                    values.ResponseCase = HermesResponseCase.Timeout;
                else
                    values.ResponseCase = HermesResponseCase.Fail;
                response.responseValues(values);
            }) { IsBackground = true }.Start();
        }
    }
}
