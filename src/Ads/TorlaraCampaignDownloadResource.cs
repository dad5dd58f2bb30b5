/*
 * Starts a download for each ad in a campaign that is not yet on disk and passes every completion
 * back to the campaign.
 */
using System.Collections.Generic;
namespace WelroRo.Ads
{
    internal class TorlaraCampaignDownloadResource
    {
        TorlaraCampaign assignedCampaign;

        /// <summary>
        /// Ads already marked downloaded are reported at once through AdDownloaded. Each remaining
        /// ad gets its own TorlaraAdDownloaderResource, which receives this instance so it can
        /// report back. The downloader list is a local variable, so this class holds no reference
        /// to those downloaders once the method returns.
        /// </summary>
        public void DownloadCampaign(TorlaraCampaign torlaraCampaign)
        {
            assignedCampaign = torlaraCampaign;
            TorlaraAd[] ads = torlaraCampaign.TorlaraAds;
            List<TorlaraAdDownloaderResource> adDownloaders = new List<TorlaraAdDownloaderResource>();
            for (int i = 0; i < ads.Length; i++)
            {
                if (ads[i].IsDownloaded)
                {
                    AdDownloaded(ads[i]);
                }
                else
                {
                    adDownloaders.Add(new TorlaraAdDownloaderResource());
                    TorlaraConsole.Log("Downloading ad ID : " + ads[i].ID);
                    adDownloaders[adDownloaders.Count - 1].Download(ads[i], this);

                }

            }
        }

        /// <summary>
        /// DownloadCampaign must run first, because this method passes the ad on through
        /// assignedCampaign.
        /// </summary>
        public void AdDownloaded(TorlaraAd adDownloaded)
        {
            TorlaraConsole.Log("Texture downloaded for ID : " + adDownloaded.ID);
            assignedCampaign.AdDownloaded(adDownloaded);
        }
    }
}
