/*
 * Plays the hunt's music and effects through two AudioSources added at Awake, one for each use, so
 * effects never cut the music. Play(Bgm) swaps the track; Play(Se) layers one-shot effects.
 */
using Assets.Scripts.Core.Utils;
using UnityEngine;

namespace Assets.Scripts.TreasureHunt
{
    /// <summary>
    /// 宝探しの BGM と効果音
    /// </summary>
    public sealed class TreasureHuntAudio : SingletonMonoBehaviour<TreasureHuntAudio>
    {
        public enum Bgm { None, Searching, SearchHurry, Timeout, Result }
        public enum Se { Tap, FoundTreasure }

        [SerializeField] private AudioClip searching;
        [SerializeField] private AudioClip searchHurry;
        [SerializeField] private AudioClip timeout;
        [SerializeField] private AudioClip result;
        [SerializeField] private AudioClip tap;
        [SerializeField] private AudioClip foundTreasure;

        private AudioSource bgmAudio;
        private AudioSource seAudio;

        protected override void Awake()
        {
            base.Awake();
            bgmAudio = gameObject.AddComponent<AudioSource>();
            seAudio = gameObject.AddComponent<AudioSource>();
            bgmAudio.playOnAwake = false;
            seAudio.playOnAwake = false;
        }

        /// <summary>
        /// BGM を切り替える（None は停止）。探索中の BGM だけ繰り返す
        /// </summary>
        public void Play(Bgm bgm)
        {
            // Stop first so the old track ends even when the new clip is null, as for None or an
            // unassigned field.
            bgmAudio.Stop();
            bgmAudio.clip = bgm == Bgm.Searching ? searching : bgm == Bgm.SearchHurry ? searchHurry
                : bgm == Bgm.Timeout ? timeout : bgm == Bgm.Result ? result : null;
            // Only the two search tracks loop; Timeout and Result play once.
            bgmAudio.loop = bgm == Bgm.Searching || bgm == Bgm.SearchHurry;
            if (bgmAudio.clip != null) bgmAudio.Play();
        }

        public void Play(Se se)
        {
            // Any value but Tap plays foundTreasure; a missing clip plays nothing.
            var clip = se == Se.Tap ? tap : foundTreasure;
            if (clip != null) seAudio.PlayOneShot(clip);
        }
    }
}
