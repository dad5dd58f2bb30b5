using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using AdServer;
using UnityEngine;
using WelroRo;
using WelroRo.Display;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// A game on the engine stand-in, with its own data folder, and the ad-service stand-in on a free port, or
    /// nothing listening there. Torlara keeps static state, so each game runs in an AppDomain of its own.
    /// </summary>
    sealed class Game : IDisposable
    {
        public const string ID = "game";
        public readonly string Root = NewRoot();
        public readonly AdService Server;

        /// <summary>Runs the test in a new AppDomain; its failure comes back as an Exception, since xunit's
        /// cannot cross.</summary>
        public static void Run(CrossAppDomainDelegate test)
        {
            var domain = AppDomain.CreateDomain("game", null, AppDomain.CurrentDomain.SetupInformation);
            try { domain.DoCallBack(new Isolated { test = test }.Run); }
            finally { AppDomain.Unload(domain); }
        }

        [Serializable]
        class Isolated
        {
            public CrossAppDomainDelegate test;

            public void Run()
            {
                try { test(); }
                catch (Exception e) { throw new Exception(e.ToString()); }
            }
        }

        /// <summary>With no ad IDs there is no server; with an empty list the server holds no ads.</summary>
        public Game(int[] serverAds = null, bool slow = false)
        {
            Application.persistentDataPath = Path.Combine(Root, "data");
            var port = FreePort();
            Environment.SetEnvironmentVariable("TORLARA_SERVER", "http://127.0.0.1:" + port);
            if (serverAds != null)
                Server = new AdService(PutAds(Path.Combine(Root, "ads"), serverAds), port, slow);
        }

        public string Torlara { get { return Path.Combine(Root, "data", ID, "torlara"); } }
        public string Hermes { get { return Path.Combine(Torlara, "hermes"); } }
        public string Prophet { get { return Path.Combine(Torlara, "prophet", ID + ".txt"); } }

        public static string Log { get { return TorlaraConsole.GetBuilderContents(); } }

        /// <summary>Copies the placeholder ads in, ad 1 as a 64x32 PNG and every other as a 32x32 one.</summary>
        public static string PutAds(string folder, params int[] ids)
        {
            Directory.CreateDirectory(folder);
            foreach (var id in ids)
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ads", AdName(id == 1 ? 1 : 2)), Path.Combine(folder, AdName(id)));
            return folder;
        }

        public static string AdName(int id)
        {
            return id + "_1700000000000_4102444800000_5_spring.png";
        }

        public void StoreSessions(string lines)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Prophet));
            File.WriteAllText(Prophet, lines);
        }

        public static TorlaraAdDisplay Display(int id)
        {
            var billboard = new GameObject("Billboard " + id);
            billboard.AddComponent<Renderer>().material.mainTexture = new Texture2D(1, 1);
            var display = billboard.AddComponent<TorlaraAdDisplay>();
            display.id = id;
            return display;
        }

        /// <summary>Plays until the condition holds, at most the seconds given; whether it held.</summary>
        public static bool Until(Func<bool> condition, float seconds = 10)
        {
            for (var played = 0f; !condition() && played < seconds; played += 0.1f)
                StandInHost.Play(0.1f);
            return condition();
        }

        public string[] Requests(string path)
        {
            return Server.Requests.Where(r => r.Contains(path)).ToArray();
        }

        public static string NewRoot()
        {
            return Path.Combine(Path.GetTempPath(), "torlara-test-" + Guid.NewGuid().ToString("N"));
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            if (Server != null)
                Server.Dispose();
        }
    }
}
