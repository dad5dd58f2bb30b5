using System.Collections.Generic;
using System.IO;
using UnityEngine;
using WelroRo.Ads;

namespace WelroRo {
	/// <summary>
	/// Loads every downloaded ad into a texture. Downloads end on other threads, so the ads are queued
	/// and loaded on the main thread, in Update. It survives scene loads.
	/// </summary>
	internal class TorlaraCache : MonoBehaviour {
		readonly Queue<TorlaraAd> downloadedAds = new Queue<TorlaraAd>();

		void Awake ()
		{
			DontDestroyOnLoad (gameObject);
			EventExchange.OnTorlaraAdDownloaded += ad => {
				lock (downloadedAds)
					downloadedAds.Enqueue (ad);
			};
		}

		void Update ()
		{
			while (true) {
				TorlaraAd ad;
				lock (downloadedAds) {
					if (downloadedAds.Count == 0)
						return;
					ad = downloadedAds.Dequeue ();
				}
				ad.OnLoadingBegin ();
				var texture = new Texture2D (2, 2);
				texture.LoadImage (File.ReadAllBytes (ad.LocalPath));
				ad.OnLoaded (texture);
			}
		}
	}
}
