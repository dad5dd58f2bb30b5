using System.Diagnostics;
using System.Threading;
using WelroRo.Remote;

namespace WelroRo.NetSpeedTestTools {
	/// <summary>
	/// Where the speed test downloads its payload from, and how many times.
	/// </summary>
	internal class NetSpeedTestOptions {
		internal string url;
		internal int runs;

		internal static NetSpeedTestOptions Default() {
			return new NetSpeedTestOptions() { url = TorlaraRemoteGlossary.speedTestApi, runs = 3 };
		}
	}

	internal class NetSpeedTestResource {
		/// <summary>
		/// Off the calling thread, downloads the payload once a run and times it, then calls back once
		/// with the runs' average. A failed run counts as FailureValues, which fails the whole test.
		/// </summary>
		internal void RunSpeedTest(NetSpeedTestOptions options, SpeedTestResult result) {
			new Thread(() => {
				var sum = NetSpeedTestResultValues.EmptyValues();
				for (int i = 0; i < options.runs; i++) {
					sum += Run(options.url);
				}
				var average = sum / options.runs;
				TorlaraConsole.Log("Speed test: " + average.speedInMbps + " Mbps");
				result.resultValues(average);
			}) { IsBackground = true }.Start();
		}

		static NetSpeedTestResultValues Run(string url) {
			var clock = Stopwatch.StartNew();
			var answer = RemoteRequest.Send("GET", url, null);
			var seconds = (float)clock.Elapsed.TotalSeconds;
			if (answer.status != 200) {
				return NetSpeedTestResultValues.FailureValues();
			}
			var megabytes = answer.body.Length / 1000000f;
			return new NetSpeedTestResultValues(seconds, megabytes, megabytes * 8 / seconds);
		}
	}
}
