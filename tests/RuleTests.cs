/*
 * Checks the SDK's pieces one at a time: the console, the JSON reader and writer, campaign checks,
 * the Hermes, Oracle and speed test clients against AdService on free ports, and the quit and
 * level paths that GameTests rest on. Tests that touch Torlara's static state, the data folder or
 * the console run inside Game.Run; the rest run in the runner's own domain. Callbacks are awaited
 * with a ManualResetEvent for at most 15 seconds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using AdServer;
using UnityEngine;
using WelroRo;
using WelroRo.Ads;
using WelroRo.Local;
using WelroRo.NetSpeedTestTools;
using WelroRo.Remote;
using WelroRo.Utils.MiniJSON;
using Xunit;

namespace Tests
{
    /// <summary>The rules, branches and error paths that GameTests rest on.</summary>
    public class RuleTests
    {
        [Fact]
        public void ConsolePrintsLogAndWarningOnlyWhenEnabledYetKeepsEveryMessage()
        {
            // Runs in its own AppDomain, so Console.SetOut and the console's enabled state reach
            // no other test.
            Game.Run(() => {
                var printed = new StringWriter();
                Console.SetOut(printed);
                // While disabled, Log and Warning print nothing but are still kept in the builder;
                // the Force variants and Error print regardless.
                TorlaraConsole.Disable();
                TorlaraConsole.Log("hidden log");
                TorlaraConsole.Warning("hidden warning");
                TorlaraConsole.ForceLog("forced log");
                TorlaraConsole.ForceWarning("forced warning");
                TorlaraConsole.Error("an error");
                TorlaraConsole.Enable();
                TorlaraConsole.Log("shown log");
#pragma warning disable 612
                TorlaraConsole.SetProductionMode(true);
                TorlaraConsole.Warning("hidden in production");
                TorlaraConsole.SetProductionMode(false);
#pragma warning restore 612
                TorlaraConsole.Warning("shown warning");
                var contents = TorlaraConsole.GetBuilderContents();
                // One check covers all three unprinted messages, since each contains "hidden".
                Assert.DoesNotContain("hidden", printed.ToString());
                foreach (var message in new[] { "forced log", "forced warning", "an error", "shown log", "shown warning" })
                    Assert.Contains(message, printed.ToString());
                // Every message must be kept in the builder with a newline after it, whether it
                // was printed or not.
                foreach (var message in new[] { "hidden log", "hidden warning", "forced log", "hidden in production", "shown warning" })
                    Assert.Contains(message + "\n", contents);
                // The contents read must end with the TORLARA_SESSION_ENDED marker, after the last
                // message.
                Assert.Matches("\\*\\*\\*TORLARA_SESSION_ENDED AT .*\\*\\*\\*$", contents);
            });
        }

        [Fact]
        public void JsonReadsAndWritesTheTypesTheSdkUses()
        {
            // Covers each JSON kind the SDK reads: integer, fraction, escaped string, true, null
            // and an empty object.
            var text = "{\"list\":[1,2.5,\"a\\\"\\n\",true,null],\"empty\":{}}";
            var value = (Dictionary<string, object>)Json.Deserialize(text);
            // Whole numbers come back as long and fractions as double, hence the expected 1L and
            // 2.5.
            Assert.Equal(new object[] { 1L, 2.5, "a\"\n", true, null }, (List<object>)value["list"]);
            Assert.Empty((Dictionary<string, object>)value["empty"]);
            // Writing the parsed value must give back exactly the input text, escapes and key
            // order included.
            Assert.Equal(text, Json.Serialize(value));
            // A StringBuilder is written as a string, and the float 1.5f as 1.5.
            Assert.Equal("[\"x\",1.5]", Json.Serialize(new List<object> { new StringBuilder("x"), 1.5f }));
            // Cut-off input gives null rather than throwing.
            Assert.Null(Json.Deserialize("[1,"));
        }

        [Fact]
        public void CampaignOrdersAdsByIdAndRefusesARepeatedOrMissingId()
        {
            // Urls(2, 1) lists ad 2 before ad 1; the campaign must still pass its check and index
            // its ads 0 and 1.
            var campaign = TorlaraCampaign.FromJSON(Urls(2, 1));
            Assert.True(campaign.HandleInconsistencyIssues());
            Assert.Equal(new[] { 0, 1 }, campaign.TorlaraAds.Select(ad => ad.Index));
            // A repeated ID 2, or ID 3 with no ID 2, must make the check fail.
            Assert.False(TorlaraCampaign.FromJSON(Urls(1, 2, 2)).HandleInconsistencyIssues());
            Assert.False(TorlaraCampaign.FromJSON(Urls(1, 3)).HandleInconsistencyIssues());
        }

        [Fact]
        public void AFailedDownloadIsLeftUnmarkedAndNotHandedOnToBeLoaded()
        {
            Game.Run(() => {
                using (var game = new Game())
                {
                    // EnsureLocalStructure makes the folders before ad 1 is copied into Hermes; ad
                    // 2 has no file there.
                    TorlaraLocalPaths.EnsureLocalStructure(Game.ID);
                    Game.PutAds(game.Hermes, 1);
                    var handedOn = new List<TorlaraAd>();
                    // The handler goes on a static event, and unloading the test's AppDomain keeps
                    // it from outliving the test.
                    EventExchange.OnTorlaraAdDownloaded += handedOn.Add;
                    var campaign = TorlaraCampaign.FromJSON(Urls(1, 2));
                    foreach (var ad in campaign.TorlaraAds)
                        campaign.AdDownloaded(ad);
                    // Only ad 1, whose file exists, may be marked downloaded and handed on.
                    Assert.Equal(new[] { true, false }, campaign.TorlaraAds.Select(ad => ad.IsDownloaded));
                    Assert.Equal(new[] { 1 }, handedOn.Select(ad => ad.ID));
                }
            });
        }

        [Fact]
        public void AHermesReplyWithAGapIsRefusedAndNothingIsDownloaded()
        {
            Game.Run(() => {
                // The server holds ads 1 and 3, so Hermes replies with a gap at ID 2.
                using (var game = new Game(new[] { 1, 3 }))
                {
                    Game.PutAds(game.Hermes, 1);
                    Torlara.Instance.Init(Game.ID);
                    Assert.True(Game.Until(() => Game.Log.Contains("Campaign refused: there is no ad with ID 2")));
                    // Half a second more of frames gives any ad download a chance to start before
                    // the test asserts that none did.
                    StandInHost.Play(0.5f);
                    Assert.Empty(game.Requests("/ads/"));
                    // The saved ad 1 stays in Hermes and no other file is written there.
                    Assert.Equal(new[] { Game.AdName(1) }, Directory.GetFiles(game.Hermes).Select(Path.GetFileName));
                }
            });
        }

        [Fact]
        public void HermesAnswersSuccessNoInventoryOrFail()
        {
            // Two servers on separate free ports, one holding ad 1 and one with an empty folder.
            var root = Game.NewRoot();
            using (var withAds = new AdService(Game.PutAds(Path.Combine(root, "ads"), 1), Game.FreePort()))
            using (var withNone = new AdService(Game.PutAds(Path.Combine(root, "none")), Game.FreePort()))
            {
                var answer = AskHermes(withAds.Url);
                Assert.Equal(HermesResponseCase.Success, answer.ResponseCase);
                // A success carries a JSON list of ad URLs on the answering server, each made of
                // its Url, /ads/ and the file name.
                Assert.Equal(new object[] { withAds.Url + "/ads/" + Game.AdName(1) }, (List<object>)Json.Deserialize(answer.JSONResponse));
                Assert.Equal(HermesResponseCase.NoInventory, AskHermes(withNone.Url).ResponseCase);
                // A port released by FreePort has no listener, so the request must fail.
                Assert.Equal(HermesResponseCase.Fail, AskHermes("http://127.0.0.1:" + Game.FreePort()).ResponseCase);
            }
        }

        [Fact]
        public void SpeedTestAveragesItsRunsAndCallsBackOnce()
        {
            using (var server = new AdService(Game.PutAds(Path.Combine(Game.NewRoot(), "ads")), Game.FreePort()))
            {
                var results = new List<NetSpeedTestResultValues>();
                var answered = new ManualResetEvent(false);
                // Three runs must make three requests to the server but give only one callback.
                var options = new NetSpeedTestOptions { url = server.Url + "/api/v4/speedtest", runs = 3 };
                new NetSpeedTestResource().RunSpeedTest(options, new SpeedTestResult {
                    resultValues = values => { results.Add(values); answered.Set(); }
                });
                Assert.True(answered.WaitOne(15000));
                Assert.Single(results);
                Assert.True(results[0].success);
                // The MB figure is compared to six decimal places.
                Assert.Equal(0.004096f, results[0].dataDownloadedInMB, 6);
                Assert.Equal(3, server.Requests.Count);
            }
        }

        [Fact]
        public void OracleCallsBackFromAnotherThreadWithSuccessOrFail()
        {
            var root = Game.NewRoot();
            using (var server = new AdService(Game.PutAds(Path.Combine(root, "ads")), Game.FreePort()))
            {
                TorlaraRemoteGlossary.oracleApi = server.Url + "/api/v4/sessions";
                Assert.Equal(OracleResponseCase.Success, Post("{\"a\":1}"));
                // The server writes each posted body as one line of SessionsFile.
                Assert.Equal("{\"a\":1}\n", File.ReadAllText(server.SessionsFile));
                // Pointed at a free port with no listener, the post must fail.
                TorlaraRemoteGlossary.oracleApi = "http://127.0.0.1:" + Game.FreePort() + "/api/v4/sessions";
                Assert.Equal(OracleResponseCase.Fail, Post("{\"a\":1}"));
            }
        }

        [Fact]
        public void WhenOracleFailsStoredSessionsStayAndTheEndedSessionIsAddedToThem()
        {
            Game.Run(() => {
                using (var game = new Game(new[] { 1 }))
                {
                    // One stored session, and an Oracle address with no listener, set after Game
                    // fills TORLARA_SERVER and before Init.
                    game.StoreSessions("{\"a\":1}\n");
                    PointOracleAtNothing();
                    Game.Display(0);
                    Torlara.Instance.Init(Game.ID);
                    // Waits until the upload of the stored sessions has been tried and logged as
                    // failed.
                    Assert.True(Game.Until(() => Torlara.Instance.HasCampaign && Game.Log.Contains("Offline session info upload failed")));
                    Torlara.QuitGame();
                    Assert.True(StandInHost.Play(5));
                    // The stored session stays first, and the session ended by the quit is
                    // appended as the second line.
                    var stored = File.ReadAllLines(game.Prophet);
                    Assert.Equal("{\"a\":1}", stored[0]);
                    Assert.Contains("t_PO_1", stored[1]);
                }
            });
        }

        [Fact]
        public void TheMonitorRecordsTheLevelOnlyOnceEveryDisplayHasReported()
        {
            Game.Run(() => {
                using (new Game())
                {
                    // Two displays made before Init get Start during the half second of frames.
                    var displays = new[] { Game.Display(0), Game.Display(1) };
                    Torlara.Instance.Init(Game.ID);
                    StandInHost.Play(0.5f);
                    // Destroy sends OnDestroy at once, so the log can be read straight after.
                    // Nothing is recorded after one of the two displays goes, and the level is
                    // recorded after the second.
                    Component.Destroy(displays[0].gameObject);
                    Assert.DoesNotContain("Scene change/close", Game.Log);
                    Component.Destroy(displays[1].gameObject);
                    Assert.Contains("Scene change/close", Game.Log);
                }
            });
        }

        [Fact]
        public void QuitWithNoDisplayOnTheSceneEndsTheSessionThroughTheMonitor()
        {
            Game.Run(() => {
                using (var game = new Game(new[] { 1 }))
                {
                    // With no display on the scene, quitting must still log that there are no ad
                    // objects and write logs.txt.
                    Torlara.Instance.Init(Game.ID);
                    Assert.True(Game.Until(() => Torlara.Instance.HasCampaign));
                    Torlara.QuitGame();
                    Assert.True(StandInHost.Play(5));
                    Assert.Contains("No ad objects on scene", Game.Log);
                    Assert.True(File.Exists(Path.Combine(game.Torlara, "logs.txt")));
                }
            });
        }

        [Fact]
        public void QuitBeforeTheModeIsKnownSavesAtOnceAndQuits()
        {
            Game.Run(() => {
                using (var game = new Game(new[] { 1 }, slow: true))
                {
                    // QuitGame comes straight after Init with no frame played, and the files are
                    // checked at once, so the save must happen within the call.
                    Torlara.Instance.Init(Game.ID);
                    Torlara.QuitGame();
                    Assert.Contains("\"Game_ID\":\"game\"", File.ReadAllText(game.Prophet));
                    Assert.True(File.Exists(Path.Combine(game.Torlara, "logs.txt")));
                    // Play returns true without playing a frame when quit was already requested,
                    // since its loop checks that first.
                    Assert.True(StandInHost.Play(1));
                    Assert.DoesNotContain("Broadcasting quit", Game.Log);
                }
            });
        }

        /// <summary>Kept out of the test's own method, which may read the addresses from TORLARA_SERVER when it
        /// is compiled, before the game has set it.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void PointOracleAtNothing()
        {
            TorlaraRemoteGlossary.oracleApi = "http://127.0.0.1:" + Game.FreePort() + "/api/v4/sessions";
        }

        /// <summary>
        /// Builds a JSON array of ad URLs, one per ID in the order given, each ending in
        /// Game.AdName(id).
        /// </summary>
        static string Urls(params int[] ids)
        {
            return Json.Serialize(ids.Select(id => "http://127.0.0.1/ads/" + Game.AdName(id)).ToList());
        }

        /// <summary>
        /// Points the static Hermes address at the given server, asks with fixed game, device and
        /// payload values, and blocks until the callback sets the event.
        /// </summary>
        static HermesResponseValues AskHermes(string server)
        {
            TorlaraRemoteGlossary.hermesApi = server + "/api/v4/hermes";
            HermesResponseValues answer = null;
            var answered = new ManualResetEvent(false);
            new HermesExecutor().GetAdResponseAsJSON(Game.ID, "device", "{}", new HermesResponse {
                responseValues = values => { answer = values; answered.Set(); }
            });
            Assert.True(answered.WaitOne(15000));
            return answer;
        }

        static OracleResponseCase Post(string json)
        {
            // Timeout is only the starting value; if the callback never runs, the WaitOne
            // assertion fails before it could be returned.
            var answer = OracleResponseCase.Timeout;
            var caller = Thread.CurrentThread;
            Thread answeredOn = null;
            var answered = new ManualResetEvent(false);
            new OracleResource().PostSessionInfoAsJSON(json, new OracleResponse {
                responseValues = values => { answeredOn = Thread.CurrentThread; answer = values.ResponseCase; answered.Set(); }
            });
            Assert.True(answered.WaitOne(15000));
            // The callback must run on a thread other than the caller's.
            Assert.NotSame(caller, answeredOn);
            return answer;
        }
    }
}
