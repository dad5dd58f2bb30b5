/*
 * Drives the SDK end to end through Game. Each test builds a fresh Game inside Game.Run, so
 * Torlara's static state starts empty, then calls Torlara.Instance.Init as a host would. It then
 * plays frames with Game.Until or StandInHost.Play and checks the folders, files, server requests
 * and log left behind. Frames are needed because behaviours get Start, Update and coroutine steps
 * only from the player loop. A Game built without ad IDs has nothing listening on its port, which
 * is how the offline cases are made.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using WelroRo;
using WelroRo.Display;
using Xunit;

namespace Tests
{
    /// <summary>One test for each thing the SDK does for a game, each game started as a host starts it.</summary>
    public class GameTests
    {
        [Fact]
        public void StartCreatesTheFoldersAndASecondInitOnlyLogs()
        {
            Game.Run(() => {
                using (var game = new Game())
                {
                    // The folders are checked straight after Init with no frame played, so the
                    // test requires Init to create them within the call.
                    Torlara.Instance.Init(Game.ID);
                    Assert.True(Directory.Exists(game.Hermes));
                    Assert.True(Directory.Exists(Path.GetDirectoryName(game.Prophet)));
                    // A second Init with another ID must only log; the absence of "ID other" in
                    // the log shows the new ID was never taken up.
                    Torlara.Instance.Init("other");
                    Assert.Contains("Torlara already initialized", Game.Log);
                    Assert.DoesNotContain("ID other", Game.Log);
                }
            });
        }

        [Fact]
        public void HighBandwidthPostsStoredSessionsEmptiesHermesAndDownloadsTheCampaign()
        {
            Game.Run(() => {
                using (var game = new Game(new[] { 1, 2 }))
                {
                    // Two stored session lines and a stale ad 7 in Hermes, while the server offers
                    // only ads 1 and 2.
                    game.StoreSessions("{\"a\":1}\n{\"b\":2}\n");
                    Game.PutAds(game.Hermes, 7);
                    Torlara.Instance.Init(Game.ID);
                    // Waits for all three effects together: the stored sessions file gone, Hermes
                    // down to two files, and every campaign ad downloaded.
                    Assert.True(Game.Until(() => !File.Exists(game.Prophet) && Directory.GetFiles(game.Hermes).Length == 2
                        && Torlara.Instance.Campaign.TorlaraAds.All(ad => ad.IsDownloaded)));
                    // Both stored lines must reach the server as one JSON array, which the server
                    // writes as a single line.
                    Assert.Equal("[{\"a\":1},{\"b\":2}]\n", File.ReadAllText(game.Server.SessionsFile));
                    // Ad 7 must be gone and only the campaign's ads left; the names are sorted
                    // because GetFiles gives no fixed order.
                    Assert.Equal(new[] { Game.AdName(1), Game.AdName(2) }, Directory.GetFiles(game.Hermes).Select(Path.GetFileName).OrderBy(n => n));
                    Assert.Single(game.Requests("/api/v4/hermes"));
                }
            });
        }

        [Fact]
        public void LowBandwidthSyncsStoredSessionsAndUsesTheSavedCampaignWithoutAskingHermes()
        {
            Game.Run(() => {
                // The server is built with slow set and Hermes already holds both ads, so the test
                // expects the saved campaign to be used with no Hermes or ad request.
                using (var game = new Game(new[] { 1, 2 }, slow: true))
                {
                    game.StoreSessions("{\"a\":1}\n");
                    Game.PutAds(game.Hermes, 1, 2);
                    Torlara.Instance.Init(Game.ID);
                    // Allows 15 seconds rather than Until's default of 10.
                    Assert.True(Game.Until(() => !File.Exists(game.Prophet) && Torlara.Instance.HasCampaign
                        && Torlara.Instance.Campaign.TorlaraAds.All(ad => ad.IsLoaded), 15));
                    Assert.Equal("[{\"a\":1}]\n", File.ReadAllText(game.Server.SessionsFile));
                    Assert.Empty(game.Requests("/api/v4/hermes"));
                    Assert.Empty(game.Requests("/ads/"));
                }
            });
        }

        [Fact]
        public void OfflineUsesTheSavedCampaignAndPostsNothing()
        {
            Game.Run(() => {
                // No ad IDs, so no server listens on the address the game is given.
                using (var game = new Game())
                {
                    game.StoreSessions("{\"a\":1}\n");
                    Game.PutAds(game.Hermes, 1);
                    Torlara.Instance.Init(Game.ID);
                    Assert.True(Game.Until(() => Torlara.Instance.HasCampaign && Torlara.Instance.Campaign.TorlaraAds[0].IsLoaded));
                    // The stored session must be left exactly as written, and nothing may be
                    // logged as uploading.
                    Assert.Equal("{\"a\":1}\n", File.ReadAllText(game.Prophet));
                    Assert.DoesNotContain("Uploading", Game.Log);
                }
            });
        }

        [Fact]
        public void NoInventoryLogsAndFallsBackToTheSavedCampaign()
        {
            Game.Run(() => {
                // An empty list starts a server with no ads, so Hermes is asked once and answers
                // with no inventory.
                using (var game = new Game(new int[0]))
                {
                    Game.PutAds(game.Hermes, 1);
                    Torlara.Instance.Init(Game.ID);
                    // The saved ad 1 in Hermes must still be loaded as the campaign.
                    Assert.True(Game.Until(() => Torlara.Instance.Campaign != null && Torlara.Instance.Campaign.TorlaraAds[0].IsLoaded));
                    Assert.Contains("Server responded with no inventory.", Game.Log);
                    Assert.Single(game.Requests("/api/v4/hermes"));
                }
            });
        }

        [Fact]
        public void DisplaysShowTheirAdsOnceLoadedAndKeepTheDevelopersTextureOtherwise()
        {
            Game.Run(() => {
                using (new Game(new[] { 1, 2 }))
                {
                    // Three displays are made before Init, each holding a 1x1 texture; with ads 1
                    // and 2, display ids 0 and 1 get an ad and display 2 gets none.
                    var displays = new[] { Game.Display(0), Game.Display(1), Game.Display(2) };
                    var developerTexture = displays[2].GetComponent<Renderer>().material.mainTexture;
                    Torlara.Instance.Init(Game.ID);
                    Assert.True(Game.Until(() => displays.Take(2).All(d => d.status == TorlaraAdDisplayStatus.Cached)));
                    var textures = displays.Select(d => d.GetComponent<Renderer>().material.mainTexture).ToArray();
                    // Worked sizes: display 0 shows ad 1, read from its PNG header as 64x32;
                    // display 1 shows ad 2 at 32x32; display 2 keeps 1x1.
                    Assert.Equal(new[] { 64, 32, 1 }, textures.Select(t => t.width));
                    Assert.Equal(new[] { 32, 32, 1 }, textures.Select(t => t.height));
                    Assert.Equal(TorlaraAdDisplayMode.TorlaraCampaign, displays[1].mode);
                    Assert.Equal(TorlaraAdDisplayMode.DeveloperAssigned, displays[2].mode);
                    // The check is for the same instance, not merely equal sizes, and its time on
                    // screen must still be counted.
                    Assert.Same(developerTexture, textures[2]);
                    Assert.True(displays[2].displayDuration > 0);
                }
            });
        }

        [Fact]
        public void SceneChangeRecordsTheLevelAndTheMonitorStartsOver()
        {
            Game.Run(() => {
                // No server, so the campaign comes from the saved ad 1.
                using (var game = new Game())
                {
                    Game.PutAds(game.Hermes, 1);
                    var display = Game.Display(0);
                    Torlara.Instance.Init(Game.ID);
                    Assert.True(Game.Until(() => display.status == TorlaraAdDisplayStatus.Cached));
                    // LoadLevel must record the level at once, because the log is read with no
                    // frame played.
                    Application.LoadLevel(1);
                    Assert.Contains("Scene change/close", Game.Log);
                    var shortly = Game.Display(0);
                    // Half a second of frames lets the new display get Start; its duration is then
                    // set directly to a known value.
                    StandInHost.Play(0.5f);
                    shortly.displayDuration = 0.003f;
                    Application.LoadLevel(2);
                    var unseen = Game.Display(0);
                    StandInHost.Play(0.5f);
                    unseen.displayDuration = 0;
                    // Play(5) returning true means the quit request was made within those five
                    // seconds.
                    Torlara.QuitGame();
                    Assert.True(StandInHost.Play(5));
                    var levels = File.ReadAllText(game.Prophet);
                    // The stored level records carry escaped quotes, so each pattern matches
                    // backslash-quote pairs. Level 0 must show spring.png for a positive time,
                    // level 1 its display at 0, and level 2 the developer texture at 0, before
                    // sessionDuration.
                    Assert.Matches("t_PO_1\\\\\":\\\\\"spring.png>[0-9.]+\\\\\".*LevelNumber\\\\\":\\\\\"1\\\\\",\\\\\"t_PO_1\\\\\":\\\\\"spring.png>0\\\\\"", levels);
                    Assert.Contains("LevelNumber\\\":\\\"0\\\"", levels);
                    Assert.Matches("LevelNumber\\\\\":\\\\\"2\\\\\",\\\\\"t_PO_1\\\\\":\\\\\"devAssignedTexture>0\\\\\".*sessionDuration", levels);
                }
            });
        }

        [Fact]
        public void PauseRecordsTheLevelAndPostsTheSessionWithoutQuitting()
        {
            Game.Run(() => {
                using (var game = new Game(new[] { 1 }))
                {
                    // A display on the scene, so the posted session holds a t_PO_1 entry to look
                    // for.
                    Game.Display(0);
                    Torlara.Instance.Init(Game.ID);
                    Assert.True(Game.Until(() => Torlara.Instance.HasCampaign));
                    // The pause alone must post the session and log that the game is in the
                    // background.
                    StandInHost.SendApplicationPause(true);
                    Assert.True(Game.Until(() => File.Exists(game.Server.SessionsFile)));
                    Assert.Contains("t_PO_1", File.ReadAllText(game.Server.SessionsFile));
                    Assert.Contains("Game in background.", Game.Log);
                    // Play runs its full second and returns false, so the pause never asked the
                    // application to quit.
                    Assert.False(StandInHost.Play(1));
                }
            });
        }

        [Fact]
        public void QuitPostsTheSessionWritesTheLogAndQuits()
        {
            Game.Run(() => {
                using (var game = new Game(new[] { 1 }))
                {
                    Game.Display(0);
                    Torlara.Instance.Init(Game.ID);
                    Assert.True(Game.Until(() => Torlara.Instance.HasCampaign));
                    // After the quit, the test checks for the posted session, the written logs.txt
                    // and no stored sessions file left behind.
                    Torlara.QuitGame();
                    Assert.True(StandInHost.Play(5));
                    Assert.Contains("t_PO_1", File.ReadAllText(game.Server.SessionsFile));
                    Assert.Contains("Level monitor quits", File.ReadAllText(Path.Combine(game.Torlara, "logs.txt")));
                    Assert.False(File.Exists(game.Prophet));
                }
            });
        }
    }
}
