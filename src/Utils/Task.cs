/*
 * Wraps a TaskManager.TaskState built from an IEnumerator, forwarding Start, Stop, Pause and
 * Unpause to it and re-raising its Finished event. With autoStart false, as the monitor's updater
 * uses it, nothing runs until Start is called.
 */
using System.Collections;

namespace WelroRo.Utils
{
    internal class Task
    {

        public delegate void FinishedHandler(bool manual);
        public event FinishedHandler Finished;

        #region instance

        public bool Running { get { return task.Running; } }
        public bool Paused { get { return task.Paused; } }

        private TaskManager.TaskState task;

        public Task(IEnumerator c, bool autoStart = true)
        {
            task = TaskManager.CreateTask(c);
            task.Finished += TaskFinished;
            if (autoStart)
                Start();
        }

        public void Start()
        {
            task.Start();
        }
        public void Stop()
        {
            task.Stop();
        }
        public void Pause()
        {
            task.Pause();
        }
        public void Unpause()
        {
            task.Unpause();
        }

        void TaskFinished(bool manual)
        {
            // Copied to a local so that a subscriber removed between the null check and the call
            // cannot cause a null invocation.
            var handler = Finished;
            if (handler != null)
                handler(manual);
        }
        #endregion
    }
}
