/*
 * Runs an IEnumerator on a CoroutineExecutor component attached to its own new GameObject, which
 * lets code outside a MonoBehaviour start coroutines. A static counter numbers the executor names;
 * for example, the second creation with "QuitTimeout" is named "CoroutineExec: QuitTimeout (2)".
 * When the enumerator ends, the executor is terminated and dropped, so Start does nothing
 * afterwards.
 */
using System;
using System.Collections;
using UnityEngine;

namespace WelroRo.Utils{
	internal class CoRoutine
	{
		private static int objectCount;
		CoroutineExecutor executor;
	

		bool running;
		string executorName;
		/// <summary>
		/// Increments the counter but creates no executor, so Start does nothing until LazyCreate
		/// has run.
		/// </summary>
		public CoRoutine ()
		{
			objectCount++;
		}
		
		public CoRoutine(IEnumerator method, string executorObjectName, bool autoExecute = true){
			Create (method, executorObjectName, autoExecute);
		}
		
		public void LazyCreate(IEnumerator method, string executorName, bool autoExecute=true){
			Create (method, executorName, autoExecute);
		}
		
		void Create(IEnumerator method, string executorName, bool autoExecute=true){
			objectCount++;
			this.executorName =  "CoroutineExec: " + executorName+" ("+objectCount+ ")";
			executor = (new GameObject(this.executorName)).AddComponent<CoroutineExecutor>();

			executor.SetCoroutineMethod(method);

			if (autoExecute)
				Start (null);
		}

		public void Start(Action<bool> completed=null){
			if (executor == null) {
				
				return;
			}

			running = true;
			executor.Execute(onDone => {
				ExecutionEnded();
				if (completed!=null) {
					completed(true);
				}
			});
		}
		
		void ExecutionEnded(){
			Stop();
		}
		public void Stop(){
			running = false;
			if (executor!=null) {
				executor.Terminate();
				executor = null;
			}

				
		}
		public bool Running {
			get {
				return running;
			}
		}
	}
}
