/*
 * Plays the particle effects of registered entities in waves. Up to 10 queued effect sets play for
 * 5 seconds, stop for 5 seconds, then rotate to the back of the queue so later sets get a turn.
 * The Instance getter creates the manager on first use and starts the cycle one second later. From
 * then on, SwitchFXWave, PlayBrokenVFXs, StopPlayingVFXs and three waiting coroutines call one
 * another in a loop run on CoroutineRunner. Sets holding a destroyed system are dropped at each
 * switch, and once no sets remain the manager destroys itself.
 */
namespace Evrivik.RCTM
{
    using UnityEngine;
    using System.Collections;
    using System.Collections.Generic;
    using Copper.Utils;

    public class BrokenFXManager : MonoBehaviour
    {
        private const int maxSimultaneousPlaiyinVFX = 10;

        private static BrokenFXManager instance;

        /// <summary>
        /// Each entry is one entity's particle systems, handled as a group; between switches a set
        /// sits in only one of the two queues.
        /// </summary>
        Queue<ParticleSystem[]> playingVFXEntities = new Queue<ParticleSystem[]>();
        Queue<ParticleSystem[]> waitingVFXEntities = new Queue<ParticleSystem[]>();

        WaitForSeconds delayBetweenVFXWaves = new WaitForSeconds(5.0f);
        WaitForSeconds delayFirstVFXWaves = new WaitForSeconds(1.0f);

        BrokenFXManager() { }

        public static BrokenFXManager Instance
        {
            get
            {
                if (instance == null)
                {
                    // Creating the instance is what starts the wave loop, so AddBrokenEntity needs
                    // to be reached through Instance.
                    GameObject go = Instantiate<GameObject>(new GameObject());
                    go.name = "BrokenFXManager";
                    instance = go.AddComponent<BrokenFXManager>();
                    CoroutineRunner.RunCoroutine(instance.WaitForFirstVFXWave());
                }
                return instance;
            }
        }

        /// <summary>
        /// New sets wait for the next switch. With 23 waiting sets, the first wave plays sets 1 to
        /// 10, the next 11 to 20, and the next 21 to 23 followed by 1 to 7.
        /// </summary>
        public void AddBrokenEntity(ParticleSystem[] newSystem)
        {
            waitingVFXEntities.Enqueue(newSystem);
        }

        void PlayBrokenVFXs()
        {
            int countPlayingVFXRecords = playingVFXEntities.Count;
            ParticleSystem[] vfxEntities;

            // Dequeuing and re-enqueuing exactly Count times walks the queue once and keeps its
            // order; null arrays are not put back.
            for (int i = 0; i < countPlayingVFXRecords; i++)
            {
                vfxEntities = playingVFXEntities.Dequeue();

                if (vfxEntities != null)
                {
                    for (int j = 0, length = vfxEntities.Length; j < length; j++)
                    {
                        if (vfxEntities[j] != null)
                        {
                            vfxEntities[j].Play();
                        }
                        else
                        {
                            //log: one of the vfx of this vfxEntities has been destroyed.
                        }
                    }
                    playingVFXEntities.Enqueue(vfxEntities);
                }
            }
            // Plays, stops after 5 seconds, then waits another 5 seconds before the next switch.
            CoroutineRunner.RunCoroutine(WaitForWaveStop());
        }

        void StopPlayingVFXs()
        {
            int countPlayingVFXRecords = playingVFXEntities.Count;
            ParticleSystem[] vfxEntities;

            for (int i = 0; i < countPlayingVFXRecords; i++)
            {
                vfxEntities = playingVFXEntities.Dequeue();

                if (vfxEntities != null)
                {
                    for (int j = 0, length = vfxEntities.Length; j < length; j++)
                    {
                        if(vfxEntities[j] != null)
                        {
                            vfxEntities[j].Stop();
                        }
                        else
                        {
                            //log: one of the vfx of this vfxEntities has been destroyed.
                        }
                    }
                    playingVFXEntities.Enqueue(vfxEntities);
                }
            }
            CoroutineRunner.RunCoroutine(WaitForNextVFXWave());
        }

        IEnumerator WaitForNextVFXWave()
        {
            yield return delayBetweenVFXWaves;
            SwitchFXWave();
        }

        IEnumerator WaitForFirstVFXWave()
        {
            yield return delayFirstVFXWaves;
            SwitchFXWave();
        }

        IEnumerator WaitForWaveStop()
        {
            yield return delayBetweenVFXWaves;
            StopPlayingVFXs();
        }

        void SwitchFXWave()
        {
            // Playing sets go back behind the waiting ones, which gives round-robin order; a set
            // with any destroyed system is not requeued.
            while (playingVFXEntities.Count > 0)
            {
                bool hasValidSystem = true;
                ParticleSystem[] systems = playingVFXEntities.Dequeue();
                for (int j = 0; j < systems.Length; j++)
                {
                    if (systems[j] == null)
                    {
                        hasValidSystem = false;
                    }
                }
                if (hasValidSystem)
                {
                    waitingVFXEntities.Enqueue(systems);
                }
            }

            for (int i = 0; i < maxSimultaneousPlaiyinVFX; i++)
            {
                if (waitingVFXEntities.Count > 0)
                {
                    playingVFXEntities.Enqueue(waitingVFXEntities.Dequeue());
                }
                else
                {
                    break;
                }
            }
            
            // Self-destruction happens only when both queues are empty. It nulls the static
            // instance, so the next Instance access builds a new manager and restarts the cycle.
            if(playingVFXEntities.Count + waitingVFXEntities.Count == 0)
            {
                AutoDestruction();
            }
            else
            {
                PlayBrokenVFXs();
            }
        }

        static void AutoDestruction()
        {
            if (instance != null)
            {
                Destroy(instance.gameObject);
                instance = null;
            }
        }
    }
}
