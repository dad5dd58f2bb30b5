using UnityEngine;
using WelroRo.Ads;

namespace WelroRo.Display
{
	/// <summary>
	/// Put on an object with a Renderer to show the campaign's ad whose ID is id + 1 (id 0 to 6).
	/// Until that ad is loaded, the texture the developer gave the material stays.
	/// </summary>
	public class TorlaraAdDisplay : MonoBehaviour
	{
		public int id;

		internal TorlaraAdDisplayMode mode = TorlaraAdDisplayMode.DeveloperAssigned;
		internal TorlaraAdDisplayStatus status = TorlaraAdDisplayStatus.Querying;
		internal float displayDuration;
		TorlaraAd ad;

		void Start ()
		{
			TorlaraMonitor.Instance.RegisterAdDisplayOnCreate (this);
			EventExchange.OnGameQuit += HandleOnGameQuit;
		}

		void Update ()
		{
			displayDuration += Time.deltaTime;
			if (status == TorlaraAdDisplayStatus.Cached || !Torlara.Instance.HasCampaign)
				return;
			if (ad == null) {
				ad = Torlara.Instance.GetTorlaraAdByIndex (id);
				if (ad == null)
					return;
				status = TorlaraAdDisplayStatus.Caching;
			}
			if (ad.IsLoaded) {
				GetComponent<Renderer> ().material.mainTexture = ad._Texture;
				mode = TorlaraAdDisplayMode.TorlaraCampaign;
				status = TorlaraAdDisplayStatus.Cached;
			}
		}

		void OnDestroy ()
		{
			EventExchange.OnGameQuit -= HandleOnGameQuit;
			TorlaraMonitor.Instance.RegisterAdDisplayOnDestroy (this, 0);
		}

		void OnApplicationPause (bool pause)
		{
			if (pause)
				TorlaraMonitor.Instance.RegisterAdDisplayOnDestroy (this, 1);
		}

		void HandleOnGameQuit ()
		{
			TorlaraMonitor.Instance.RegisterAdDisplayOnDestroy (this, 2);
		}
	}
}
