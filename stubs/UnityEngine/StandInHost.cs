// A stand-in for the Unity engine's player, not Unity's API: the host program (the example, the tests) calls it
// to play frames in real time, about 30 a second, and to send the application's pause to every behaviour.
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace UnityEngine
{
    public static class StandInHost
    {
        /// <summary>Plays frames until Application.Quit is called or the seconds have passed; true when the game
        /// quit.</summary>
        public static bool Play(float seconds)
        {
            var clock = Stopwatch.StartNew();
            var last = 0f;
            while (!Application.quitRequested && clock.Elapsed.TotalSeconds < seconds)
            {
                Thread.Sleep(33);
                var now = (float)clock.Elapsed.TotalSeconds;
                Time.deltaTime = now - last;
                Time.time += Time.deltaTime;
                last = now;
                Frame();
            }
            return Application.quitRequested;
        }

        public static void SendApplicationPause(bool paused)
        {
            foreach (var behaviour in Behaviours())
                behaviour.Send("OnApplicationPause", paused);
        }

        static void Frame()
        {
            var behaviours = Behaviours();
            foreach (var behaviour in behaviours.Where(b => !b.started && !b.gameObject.destroyed))
            {
                behaviour.started = true;
                behaviour.Send("Start");
            }
            foreach (var behaviour in behaviours.Where(b => b.started && !b.gameObject.destroyed))
                behaviour.Send("Update");
            foreach (var behaviour in behaviours.Where(b => !b.gameObject.destroyed))
                behaviour.StepCoroutines();
        }

        static MonoBehaviour[] Behaviours()
        {
            return GameObject.Components().OfType<MonoBehaviour>().ToArray();
        }
    }
}
