using System.Collections.Generic;
using UnityEngine;
using WelroRo.Utils.MiniJSON;

namespace WelroRo.Core
{
    /// <summary>
    /// What the ad server is told about the device.
    /// </summary>
    internal static class Ecosystem
    {
        public static string GetDeviceIdentifier()
        {
            return SystemInfo.deviceUniqueIdentifier;
        }

        /// <summary>
        /// The device's language, type, model and OS as one JSON object, with its identifier only when
        /// asked for.
        /// </summary>
        public static string GetAllAsString(bool withIdentifier)
        {
            var values = new Dictionary<string, object>();
            if (withIdentifier)
                values.Add("identifier", GetDeviceIdentifier());
            values.Add("deviceLanguage", Application.systemLanguage.ToString());
            values.Add("deviceType", SystemInfo.deviceType.ToString());
            values.Add("deviceModel", SystemInfo.deviceModel);
            values.Add("os", SystemInfo.operatingSystem);
            return Json.Serialize(values);
        }
    }
}
