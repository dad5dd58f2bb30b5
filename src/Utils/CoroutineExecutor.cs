using System;
using System.Collections;
using UnityEngine;

namespace WelroRo.Utils
{
    /// <summary>
    /// Runs one coroutine on its own GameObject for CoRoutine.
    /// </summary>
    internal class CoroutineExecutor : MonoBehaviour
    {
        IEnumerator method;

        public void SetCoroutineMethod(IEnumerator method)
        {
            this.method = method;
        }

        /// <summary>
        /// Calls back with true once the coroutine has run to its end.
        /// </summary>
        public void Execute(Action<bool> completed)
        {
            StartCoroutine(Run(completed));
        }

        IEnumerator Run(Action<bool> completed)
        {
            while (method.MoveNext())
                yield return method.Current;
            completed(true);
        }

        public void Terminate()
        {
            StopAllCoroutines();
            Destroy(gameObject);
        }
    }
}
