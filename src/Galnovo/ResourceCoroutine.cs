/*
 * Runs an IEnumerator on the ResourceManager singleton while ResourceManager.GameNeedsUpdate is
 * false. It waits a frame at a time while the flag is true, both before starting and after each
 * step. The job registers itself with the manager while running and unregisters when it finishes
 * or is stopped. Only a normal finish invokes the callback. Start must come before Stop, because
 * Stop checks the Coroutine that Start stores.
 */
using System.Collections;
using UnityEngine;

namespace Galnovo
{
    public class ResourceCoroutine
    {
        public IEnumerator Routine { get; private set; }
        public Coroutine Coroutine { get; private set; }
        public System.Action OnFinishCallback { get; private set; }

        public ResourceCoroutine(IEnumerator routine, System.Action finishCallback = null)
        {
            Routine = routine;
            OnFinishCallback = finishCallback;
        }

        public Coroutine Start()
        {
            Singleton<ResourceManager>.Instance.RegisterCoroutine(this, true);
            Coroutine = Singleton<ResourceManager>.Instance.StartCoroutine(RunJob());
            return Coroutine;
        }

        public void Stop()
        {
            // Stops and unregisters only when the manager reports the coroutine as running;
            // OnFinishCallback is not invoked on this path.
            if (Singleton<ResourceManager>.Instance.IsJobRunning(Coroutine))
            {
                Singleton<ResourceManager>.Instance.StopCoroutine(Coroutine);
                Singleton<ResourceManager>.Instance.RegisterCoroutine(this, false);
            }
        }

        private IEnumerator RunJob()
        {
            while(ResourceManager.GameNeedsUpdate)
            {
               yield return null;
            }

            while (Routine.MoveNext())
            {   
                // Passing Routine.Current through hands the inner routine's yield instruction to
                // Unity, so its waits still take effect.
                yield return Routine.Current;

                while(ResourceManager.GameNeedsUpdate)
                {
                    yield return null;
                }
            }

            Singleton<ResourceManager>.Instance.RegisterCoroutine(this, false);

            OnFinishCallback?.Invoke();
        }
    }
}
