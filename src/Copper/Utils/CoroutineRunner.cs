using System.Collections;
using UnityEngine;

namespace Copper.Utils
{
    /// <summary>
    /// Runs coroutines for code that is not a MonoBehaviour, on a behaviour of a kept object (not destroyed when a
    /// scene loads) that is made on first use and made again if it was destroyed.
    /// </summary>
    public static class CoroutineRunner
    {
        private class Runner : MonoBehaviour
        {
        }

        private static Runner runner;

        private static Runner Instance
        {
            get
            {
                if (runner == null)
                {
                    GameObject go = new GameObject("CoroutineRunner");
                    Object.DontDestroyOnLoad(go);
                    runner = go.AddComponent<Runner>();
                }
                return runner;
            }
        }

        public static Coroutine RunCoroutine(IEnumerator routine)
        {
            return Instance.StartCoroutine(routine);
        }

        public static void StopCoroutine(IEnumerator routine)
        {
            if (runner != null)
            {
                runner.StopCoroutine(routine);
            }
        }
    }
}
