using System.Collections.Generic;
using UnityEngine;

namespace Galnovo
{
    /// <summary>
    /// Runs the ResourceCoroutine jobs and keeps those registered until they end or are stopped.
    /// </summary>
    public class ResourceManager : Singleton<ResourceManager>
    {
        /// <summary>
        /// Set by the game while it needs the frames: jobs wait as long as it is true.
        /// </summary>
        public static bool GameNeedsUpdate { get; set; }

        private List<ResourceCoroutine> m_jobs = new List<ResourceCoroutine>();

        public void RegisterCoroutine(ResourceCoroutine a_job, bool a_register)
        {
            if (a_register)
            {
                m_jobs.Add(a_job);
            }
            else
            {
                m_jobs.Remove(a_job);
            }
        }

        public bool IsJobRunning(Coroutine a_coroutine)
        {
            return m_jobs.Exists(job => job.Coroutine == a_coroutine);
        }
    }
}
