/*
 * Names the two sources an ad display can use: developer-assigned or a Torlara campaign.
 */
using WelroRo.Ads;
using WelroRo.Core;
using WelroRo.Utils;
using UnityEngine;

namespace WelroRo.Display
{
	internal enum TorlaraAdDisplayMode
	{
		DeveloperAssigned,
		TorlaraCampaign,
	}
}
