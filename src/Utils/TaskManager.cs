using System.Collections;
using UnityEngine;

namespace WelroRo.Utils
{
    /// <summary>
    /// Runs tasks as coroutines on one MonoBehaviour that is kept across scenes, so a task goes on
    /// after a scene change.
    /// </summary>
    internal class TaskManager : MonoBehaviour
    {
        /// <summary>
        /// A coroutine that can be started, paused and stopped. Finished tells whether Stop ended it.
        /// </summary>
        public class TaskState
        {
            public delegate void FinishedHandler(bool manual);
            public event FinishedHandler Finished;

            IEnumerator coroutine;
            bool running;
            bool paused;
            bool stopped;

            public TaskState(IEnumerator coroutine)
            {
                this.coroutine = coroutine;
            }

            public bool Running { get { return running; } }
            public bool Paused { get { return paused; } }

            public void Start()
            {
                running = true;
                runner.StartCoroutine(CallWrapper());
            }

            public void Stop()
            {
                stopped = true;
                running = false;
            }

            public void Pause()
            {
                paused = true;
            }

            public void Unpause()
            {
                paused = false;
            }

            IEnumerator CallWrapper()
            {
                while (running)
                {
                    if (paused)
                        yield return null;
                    else if (coroutine.MoveNext())
                        yield return coroutine.Current;
                    else
                        running = false;
                }
                var handler = Finished;
                if (handler != null)
                    handler(stopped);
            }
        }

        static TaskManager runner;

        public static TaskState CreateTask(IEnumerator coroutine)
        {
            if (runner == null)
            {
                GameObject obj = new GameObject("TaskManager");
                runner = obj.AddComponent<TaskManager>();
                DontDestroyOnLoad(obj);
            }
            return new TaskState(coroutine);
        }
    }
}
