using System.Collections.Generic;
using System.IO;
using System.Linq;
using WelroRo.Local;
using WelroRo.Utils.MiniJSON;

namespace WelroRo.Ads
{
    /// <summary>
    /// The ads of one campaign. Once HandleInconsistencyIssues has passed, TorlaraAds[i].Index == i.
    /// </summary>
    internal class TorlaraCampaign
    {
        TorlaraAd[] torlaraAds;

        TorlaraCampaign(IEnumerable<string> imagePaths)
        {
            torlaraAds = imagePaths.Select(TorlaraAd.FromImageFilePath).ToArray();
        }

        /// <summary>
        /// Hermes answers with a JSON array of the ads' image URLs.
        /// </summary>
        public static TorlaraCampaign FromJSON(string json)
        {
            var urls = Json.Deserialize(json) as List<object> ?? new List<object>();
            return new TorlaraCampaign(urls.Cast<string>());
        }

        public static TorlaraCampaign FromDownloadedFiles()
        {
            return FromDirectory(TorlaraLocalPaths.hermesDirectory);
        }

        public static TorlaraCampaign FromServerStub()
        {
            return FromDirectory(TorlaraLocalPaths.stubServerDirectory);
        }

        static TorlaraCampaign FromDirectory(string directory)
        {
            return new TorlaraCampaign(Directory.Exists(directory) ? Directory.GetFiles(directory) : new string[0]);
        }

        public static void EmptyCampaignDirectory()
        {
            foreach (var file in Directory.GetFiles(TorlaraLocalPaths.hermesDirectory))
                File.Delete(file);
        }

        /// <summary>
        /// Orders the ads by ID. False, with the reason logged, when an ID repeats or the IDs leave a
        /// gap, since the displays find an ad by its position.
        /// </summary>
        public bool HandleInconsistencyIssues()
        {
            torlaraAds = torlaraAds.OrderBy(ad => ad.ID).ToArray();
            for (int i = 0; i < torlaraAds.Length; i++)
            {
                if (torlaraAds[i].Index == i)
                    continue;
                if (i > 0 && torlaraAds[i].ID == torlaraAds[i - 1].ID)
                    TorlaraConsole.Error("Campaign refused: ad ID " + torlaraAds[i].ID + " appears more than once");
                else
                    TorlaraConsole.Error("Campaign refused: there is no ad with ID " + (i + 1));
                return false;
            }
            return true;
        }

        public void DetermineCampaignStatus()
        {
            foreach (var ad in torlaraAds)
            {
                ad.DetermineAdValidity();
                ad.DetermineAdStatus();
            }
        }

        /// <summary>
        /// An ad whose file is on disk is marked downloaded and handed on to be loaded; a failed
        /// download is left unmarked.
        /// </summary>
        public void AdDownloaded(TorlaraAd ad)
        {
            if (!File.Exists(ad.LocalPath))
            {
                TorlaraConsole.Warning("Ad ID " + ad.ID + " could not be downloaded");
                return;
            }
            ad.OnDownloaded();
            EventExchange.TorlaraAdDownloaded(ad);
        }

        public TorlaraAd[] TorlaraAds
        {
            get { return torlaraAds; }
        }

        public bool IsEmpty
        {
            get { return torlaraAds.Length == 0; }
        }
    }
}
