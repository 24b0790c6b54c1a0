/*
 * Plays the looping opening and closing sounds and alternating footsteps on three AudioSources
 * that Awake adds to this object. OpeningSound and ClosingSound keep a running count of start and
 * stop requests. A loop plays while its count is above zero and stops when the count reaches zero
 * or below. OneStepSound plays one step clip at a time, with a slight random change in volume and
 * pitch, and then swaps the two step clips.
 */
using Assets.Scripts.Core.Utils;
using DebugWindow;
using UnityEngine;

namespace Assets.Scripts.SoundEffect
{
    public class SoundManager : SingletonMonoBehaviour<SoundManager>
    {
        [SerializeField, Range(0, 1)] private float mainVolume = 1;
        [SerializeField, Range(0, 1)] private float tateguVolume = 1;
        [SerializeField, Range(0, 1)] private float walkingVolume = 0.9f;

        [SerializeField, Range(0.8f, 1.2f)] private float walkingPitch = 0.9f;

        /// <summary>
        /// A true call adds one and a false call subtracts one. A sound requested by two callers
        /// therefore keeps playing until both send false. A false call with no earlier true call
        /// pushes the count below zero, and later true calls must first bring it back above zero.
        /// </summary>
        private int forwardAnimation = 0;
        private int rewindAnimation = 0;

        [SerializeField] private AudioClip openingTategu;

        [SerializeField] private AudioClip closingTategu;

        [SerializeField] private AudioClip leftStep;
        [SerializeField] private AudioClip rightStep;

        private AudioSource forwardAudio;
        private AudioSource rewindAudio;
        private AudioSource walkingAudio;

        private AudioClip currentClip;
        private AudioClip nextClip;
        private AudioClip tempClip;

        private float stepVolume;

        /// <summary>
        /// Volumes are multiplied out once here; for example, mainVolume 1 with walkingVolume 0.9
        /// gives a stepVolume of 0.9. Changes to the serialized volume fields after Awake don't
        /// reach these sources.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            forwardAudio = gameObject.AddComponent<AudioSource>();
            rewindAudio = gameObject.AddComponent<AudioSource>();
            walkingAudio = gameObject.AddComponent<AudioSource>();

            forwardAudio.playOnAwake = false;
            forwardAudio.loop = true;
            forwardAudio.volume= mainVolume*tateguVolume;
            
            rewindAudio.playOnAwake=false;
            rewindAudio.loop = true;
            rewindAudio.volume = mainVolume * tateguVolume;

            walkingAudio.playOnAwake = false;
            walkingAudio.loop = false;

            stepVolume = mainVolume * walkingVolume;

            forwardAudio.clip = openingTategu;
            rewindAudio.clip = closingTategu;
            currentClip = leftStep;
            nextClip = rightStep;
        }

        public void OpeningSound(bool flag)
        {
            if(flag)
            {
                forwardAnimation++;
            }
            else
            {
                forwardAnimation--;
            }

            Logging.Debug("Forward Animation Count: " + forwardAnimation.ToString());

            if(forwardAnimation>0)
            {
                PlaySound(forwardAudio);
                Logging.Debug(forwardAudio.ToString() + " is Playing");
            }
            else
            {
                StopPlaying(forwardAudio);
            }
        }

        public void ClosingSound(bool flag)
        {
            if (flag)
            {
                rewindAnimation++;
            }
            else
            {
                rewindAnimation--;
            }

            Logging.Debug("Rewind Animation Count: " + rewindAnimation.ToString());

            if (rewindAnimation > 0)
            {
                PlaySound(rewindAudio);
                Logging.Debug(rewindAudio.ToString() + " is Playing");
            }
            else
            {
                StopPlaying(rewindAudio);
            }
        }

        public void OneStepSound()
        {
            // A step request is dropped while walkingAudio reports that it is playing, so calls
            // made every frame don't stack steps.
            if (!walkingAudio.isPlaying&&currentClip!=null)
            {
                Logging.Debug("Player is Now Walking");
                // The int overload of Random.Range leaves out its upper bound, so volume is
                // 0.8–1.2 times stepVolume and pitch is 0.98–1.02 times walkingPitch. For example,
                // a stepVolume of 0.9 and a draw of 11 give 0.99.
                walkingAudio.volume = stepVolume * Random.Range(8, 13) / 10.0f;
                walkingAudio.pitch = walkingPitch * Random.Range(98, 103) / 100.0f;
                walkingAudio.PlayOneShot(currentClip);

                // Swapping makes left and right steps take turns. With no rightStep assigned,
                // leftStep repeats every time.
                if (nextClip != null)
                {
                    tempClip = currentClip;
                    currentClip = nextClip;
                    nextClip = tempClip;
                }
            }
        }

        /// <summary>
        /// The isPlaying guard stops a second start request from restarting the loop from its
        /// beginning.
        /// </summary>
        private void PlaySound(AudioSource audioSource)
        {
            if (!audioSource.isPlaying)
            {
                Logging.Debug(audioSource.name + " is Playing Tategu Sound");
                audioSource.Play();
            }
        }

        private void StopPlaying(AudioSource audioSource)
        {
            if(audioSource.isPlaying)
            {
                Logging.Debug(audioSource + "Stops Playing Tategu Sound");
                audioSource.Stop();
            }
        }
    }
}
