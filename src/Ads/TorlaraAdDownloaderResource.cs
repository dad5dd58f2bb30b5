/*
 * Downloads one ad file in the background into the hermes directory, then reports it to the
 * campaign resource. A file name that would resolve outside that directory is not fetched, but the
 * ad is still reported as done. The WebClient is created on first use and disposed by the
 * completion handler.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using WelroRo.Remote;
using WelroRo.Local;
using UnityEngine;

namespace  WelroRo.Ads{
    class  TorlaraAdDownloaderResource {
        WebClient        webClient;

        public void     Download(TorlaraAd torlaraAdToDownload, TorlaraCampaignDownloadResource invokingCampaignDownloadResource) {
            string localPath = TorlaraLocalPaths.hermesDirectory + torlaraAdToDownload.FileName;
            if ( !IsWithinFolder (TorlaraLocalPaths.hermesDirectory, localPath) ) {
                invokingCampaignDownloadResource.AdDownloaded (torlaraAdToDownload);
                return;
            }

            if ( null == webClient )
                webClient = new WebClient();

            webClient.DownloadFileCompleted += ( (Object sender, AsyncCompletedEventArgs e) => {
                invokingCampaignDownloadResource.AdDownloaded (torlaraAdToDownload);
                webClient.Dispose ();
            });
            webClient.DownloadFileAsync (new Uri (torlaraAdToDownload.ServerPath), 
                                        localPath);
        }

        /// <summary>
        /// Appending "_" and then taking the parent directory gives the folder's full path whether
        /// or not it ends with a separator. For example, "ads/" and "ads" both give the absolute
        /// "ads". The added separator stops "ads2/x" from matching, and the length test rejects the
        /// folder itself.
        /// </summary>
        private static bool IsWithinFolder(string folder, string path) {
            string root = Path.GetDirectoryName (Path.GetFullPath (folder + "_"));
            string prefix = root.EndsWith (Path.DirectorySeparatorChar.ToString ()) ? root : root + Path.DirectorySeparatorChar;
            string target = Path.GetFullPath (path);
            return target.StartsWith (prefix, StringComparison.Ordinal) && target.Length > prefix.Length;
        }
    }
}
