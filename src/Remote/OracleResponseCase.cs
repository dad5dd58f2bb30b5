/*
 * Outcomes of an Oracle request: Fail, Success or Timeout. Fail is the enum's default value.
 */
using WelroRo.Ads;
using WelroRo.Utils;
using UnityEngine;
using WelroRo.Core;
using WelroRo.Display;
using WelroRo.Utils.MiniJSON;

namespace WelroRo.Remote
{
    internal enum OracleResponseCase
    {
        Fail,
        Success,
        Timeout,
    }
}
