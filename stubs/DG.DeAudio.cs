// Replacement for the DG.DeAudio sound manager, written from the game's calls: it plays clip data
// on AudioSources of a hidden object and fades them through DG.Tweening.
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace DG.DeAudio
{
    public enum DeAudioGroupId
    {
        DeAudioGeneral,
        Music,
        UI
    }

    public enum FadeBehaviour
    {
        StopAndRewind
    }

    public class DeAudioClipData
    {
        public DeAudioGroupId group;
        public AudioClip clip;
        public float volume = 1;

        public DeAudioClipData(DeAudioGroupId group)
        {
            this.group = group;
        }
    }

    public class DeAudioSource
    {
        public readonly AudioSource audioSource;

        internal DeAudioSource(AudioSource audioSource)
        {
            this.audioSource = audioSource;
        }

        public float volume { get { return audioSource.volume; } set { audioSource.volume = value; } }

        public Tweener FadeTo(float to, float duration, bool ignoreTimeScale)
        {
            audioSource.DOKill();
            return audioSource.DOFade(to, duration);
        }
    }

    public static class DeAudioManager
    {
        internal static readonly List<DeAudioSource> sources = new List<DeAudioSource>();
        static GameObject _holder;

        /// <summary>Plays the clip on a free source, from its start and at the data's volume.</summary>
        public static DeAudioSource Play(DeAudioClipData data)
        {
            DeAudioSource source = sources.Find(s => !s.audioSource.isPlaying);
            if (source == null) {
                if (_holder == null) _holder = new GameObject("[DeAudio]");
                source = new DeAudioSource(_holder.AddComponent<AudioSource>());
                sources.Add(source);
            }
            source.audioSource.clip = data.clip;
            source.volume = data.volume;
            source.audioSource.time = 0;
            source.audioSource.Play();
            return source;
        }

        /// <summary>Fades every source playing the clip to 0, then stops and rewinds it.</summary>
        public static void FadeOut(AudioClip clip, float duration, bool ignoreTimeScale, FadeBehaviour onComplete)
        {
            foreach (DeAudioSource source in sources) {
                if (!source.audioSource.isPlaying || source.audioSource.clip != clip) continue;
                AudioSource audioSource = source.audioSource;
                source.FadeTo(0, duration, ignoreTimeScale).OnComplete(() => {
                    audioSource.Stop();
                    audioSource.time = 0;
                });
            }
        }
    }
}
