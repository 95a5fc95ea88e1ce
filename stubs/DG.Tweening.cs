// Replacement for the DG.Tweening tween engine, written from the game's calls: float tweens and
// sequences on unscaled time, advanced each frame by a MonoBehaviour on a hidden object.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public enum Ease
    {
        Linear,
        InSine,
        InQuad,
        OutQuad,
        OutCubic
    }

    public abstract class Tween
    {
        internal object id, target;
        internal Ease ease = Ease.OutQuad;
        internal bool autoKill = true, isPlaying = true, isBackwards, started, killed;
        internal float duration, position;
        internal Action onPlay, onComplete, onRewind;

        public bool IsPlaying()
        {
            return isPlaying;
        }

        public void Play()
        {
            if (isPlaying) return;
            isPlaying = true;
            if (onPlay != null) onPlay();
        }

        public void PlayForward()
        {
            isBackwards = false;
            Play();
        }

        public void PlayBackwards()
        {
            isBackwards = true;
            Play();
        }

        /// <summary>
        /// includeDelay is ignored here, since these tweens have no delay; in DOTween it chooses
        /// whether the delay plays again.
        /// </summary>
        public void Restart(bool includeDelay = true)
        {
            Goto(0);
            PlayForward();
        }

        public void Rewind()
        {
            Goto(0);
            isPlaying = false;
            if (onRewind != null) onRewind();
        }

        public void Complete()
        {
            Goto(duration);
            isPlaying = false;
            if (onComplete != null) onComplete();
            if (autoKill) Kill();
        }

        internal void Kill()
        {
            killed = true;
            isPlaying = false;
            DOTween.tweens.Remove(this);
        }

        internal void Update(float deltaTime)
        {
            Goto(Math.Clamp(position + (isBackwards ? -deltaTime : deltaTime), 0, duration));
            if (!isPlaying || killed) return;
            if (isBackwards && position <= 0) Rewind();
            else if (!isBackwards && position >= duration) Complete();
        }

        /// <summary>Moves the playhead, taking the start value first if it never ran.</summary>
        internal abstract void Goto(float to);
    }

    public class Tweener : Tween
    {
        readonly Func<float> _getter;
        readonly Action<float> _setter;
        float _startValue, _endValue;

        internal Tweener(object target, Func<float> getter, Action<float> setter, float endValue, float duration)
        {
            this.target = target;
            this.duration = duration;
            _getter = getter;
            _setter = setter;
            _endValue = endValue;
            DOTween.Add(this);
        }

        /// <summary>Sets the target to the given value now and tweens back to the value it had.</summary>
        internal void SetFrom(bool isRelative)
        {
            float current = _getter();
            _setter(isRelative ? current + _endValue : _endValue);
            _endValue = current;
        }

        internal override void Goto(float to)
        {
            if (!started) {
                started = true;
                _startValue = _getter();
            }
            position = to;
            float t = duration > 0 ? to / duration : 1;
            switch (ease) {
            case Ease.InSine: t = 1 - (float)Math.Cos(t * Math.PI / 2); break;
            case Ease.InQuad: t = t * t; break;
            case Ease.OutQuad: t = t * (2 - t); break;
            case Ease.OutCubic: t = (t - 1) * (t - 1) * (t - 1) + 1; break;
            }
            _setter(_startValue + (_endValue - _startValue) * t);
        }
    }

    public class Sequence : Tween
    {
        class Item
        {
            public float time;
            public Tween tween;
            public Action callback;
        }

        readonly List<Item> _items = new List<Item>();
        float _lastStart;

        internal Sequence()
        {
            DOTween.Add(this);
        }

        public Sequence Append(Tween tween)
        {
            return Insert(duration, tween);
        }

        /// <summary>Starts at the start of the item added last, callbacks included.</summary>
        public Sequence Join(Tween tween)
        {
            return Insert(_lastStart, tween);
        }

        public Sequence Insert(float time, Tween tween)
        {
            DOTween.tweens.Remove(tween);
            return Add(new Item { time = time, tween = tween }, time + tween.duration);
        }

        public Sequence InsertCallback(float time, Action callback)
        {
            return Add(new Item { time = time, callback = callback }, time);
        }

        Sequence Add(Item item, float end)
        {
            _items.Insert(_items.FindLastIndex(i => i.time <= item.time) + 1, item);
            _lastStart = item.time;
            duration = Math.Max(duration, end);
            return this;
        }

        internal override void Goto(float to)
        {
            // Callbacks fire when the playhead passes them going forward; one that pauses or
            // kills this sequence stops the move there.
            bool wasPlaying = isPlaying;
            foreach (Item item in _items.ToArray()) {
                if (item.callback == null || item.time <= position || item.time > to) continue;
                Move(item.time);
                item.callback();
                if (killed || (wasPlaying && !isPlaying)) return;
            }
            Move(to);
        }

        void Move(float to)
        {
            // Going backwards, later items are set first so that earlier ones win.
            bool backwards = to < position;
            position = to;
            for (int n = 0; n < _items.Count; n++) {
                Item item = _items[backwards ? _items.Count - 1 - n : n];
                if (item.tween == null || (!item.tween.started && to < item.time)) continue;
                float local = Math.Clamp(to - item.time, 0, item.tween.duration);
                if (!item.tween.started || local != item.tween.position) item.tween.Goto(local);
            }
        }
    }

    public static class DOTween
    {
        internal static readonly List<Tween> tweens = new List<Tween>();
        static TweenUpdater _updater;

        public static Sequence Sequence()
        {
            return new Sequence();
        }

        /// <summary>Kills every tween whose id or target is targetOrId, completing it first if asked.</summary>
        public static void Kill(object targetOrId, bool complete = false)
        {
            foreach (Tween t in tweens.ToArray()) {
                if (t.killed || !(Equals(t.id, targetOrId) || t.target == targetOrId)) continue;
                if (complete) t.Complete();
                t.Kill();
            }
        }

        internal static void Add(Tween tween)
        {
            if (_updater == null) _updater = new GameObject("[DOTween]").AddComponent<TweenUpdater>();
            tweens.Add(tween);
        }

        class TweenUpdater : MonoBehaviour
        {
            void Update()
            {
                foreach (Tween t in tweens.ToArray()) {
                    // Every tween advances by unscaled delta time here, so Time.timeScale never
                    // slows one. DOTween by default uses scaled time unless SetUpdate(true) is
                    // called.
                    if (t.isPlaying && !t.killed) t.Update(Time.unscaledDeltaTime);
                }
            }
        }
    }

    public static class TweenExtensions
    {
        public static T SetId<T>(this T t, object id) where T : Tween
        {
            t.id = id;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        /// <summary>Every tween runs on unscaled time already.</summary>
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            return t;
        }

        public static T SetAutoKill<T>(this T t, bool autoKill) where T : Tween
        {
            t.autoKill = autoKill;
            return t;
        }

        public static T Pause<T>(this T t) where T : Tween
        {
            t.isPlaying = false;
            return t;
        }

        public static T OnPlay<T>(this T t, Action action) where T : Tween
        {
            t.onPlay = action;
            return t;
        }

        public static T OnComplete<T>(this T t, Action action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        public static T OnRewind<T>(this T t, Action action) where T : Tween
        {
            t.onRewind = action;
            return t;
        }

        public static T From<T>(this T t, bool isRelative = false) where T : Tweener
        {
            t.SetFrom(isRelative);
            return t;
        }

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return new Tweener(target, () => target.alpha, v => target.alpha = v, endValue, duration);
        }

        public static Tweener DOFade(this AudioSource target, float endValue, float duration)
        {
            return new Tweener(target, () => target.volume, v => target.volume = v, endValue, duration);
        }

        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration)
        {
            return new Tweener(target, () => target.anchoredPosition.x,
                v => target.anchoredPosition = new Vector2(v, target.anchoredPosition.y), endValue, duration);
        }

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration)
        {
            return new Tweener(target, () => target.anchoredPosition.y,
                v => target.anchoredPosition = new Vector2(target.anchoredPosition.x, v), endValue, duration);
        }

        public static void DOKill(this Component target, bool complete = false)
        {
            DOTween.Kill(target, complete);
        }
    }
}
