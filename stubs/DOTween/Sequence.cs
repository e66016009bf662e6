// Stand-in for DOTween's Sequence: runs nested tweens and callbacks on its own timeline (Append, Join, Insert, intervals), with its own loops.
using System;
using System.Collections.Generic;

namespace DG.Tweening
{
    public sealed class Sequence : Tween
    {
        private readonly List<Item> _items = new List<Item>();
        private float _duration;
        private float _lastInsertTime;
        private float _timelinePosition;
        private int _renderedLoop = -1;

        internal Sequence()
        {
            easeType = Ease.Linear;
        }

        internal override float LoopDuration => _duration;

        public Sequence Append(Tween t)
        {
            if (Adopt(t))
            {
                _lastInsertTime = _duration;
                AddItem(new Item(_duration, t, null));
                _duration += t.SequencedLength;
            }
            return this;
        }

        public Sequence Join(Tween t)
        {
            if (Adopt(t))
            {
                AddItem(new Item(_lastInsertTime, t, null));
                _duration = Math.Max(_duration, _lastInsertTime + t.SequencedLength);
            }
            return this;
        }

        public Sequence Insert(float atPosition, Tween t)
        {
            if (Adopt(t))
            {
                _lastInsertTime = atPosition;
                AddItem(new Item(atPosition, t, null));
                _duration = Math.Max(_duration, atPosition + t.SequencedLength);
            }
            return this;
        }

        /// <summary>
        /// Unlike DOTween, this does not first check that the sequence is still active and not yet
        /// started.
        /// </summary>
        public Sequence AppendInterval(float interval)
        {
            _duration += interval;
            return this;
        }

        public Sequence PrependInterval(float interval)
        {
            Shift(interval);
            return this;
        }

        public Sequence AppendCallback(TweenCallback callback)
        {
            return InsertCallback(_duration, callback);
        }

        public Sequence InsertCallback(float atPosition, TweenCallback callback)
        {
            if (callback != null)
            {
                AddItem(new Item(atPosition, null, callback));
                _duration = Math.Max(_duration, atPosition);
            }
            return this;
        }

        /// <summary>
        /// DOTween logs a warning for each rejected tween, while this skips it silently. This also
        /// never refuses additions once the sequence has started, whereas DOTween locks a sequence
        /// against new items after it starts.
        /// </summary>
        private bool Adopt(Tween t)
        {
            if (t == null || !t.active || t.sequenceParent != null || t == this || !active)
            {
                return false;
            }
            TweenManager.Remove(t);
            t.sequenceParent = this;
            t.isPlaying = true;
            if (t.loops < 0)
            {
                t.loops = 1;
            }
            return true;
        }

        private void Shift(float time)
        {
            foreach (Item item in _items)
            {
                item.Time += time;
            }
            _lastInsertTime += time;
            _duration += time;
        }

        /// <summary>Keeps the items in order of time; items at the same time stay in the order they were added.</summary>
        private void AddItem(Item item)
        {
            int index = _items.Count;
            while (index > 0 && _items[index - 1].Time > item.Time)
            {
                index--;
            }
            _items.Insert(index, item);
        }

        internal override void Startup()
        {
            if (!isRelative)
            {
                return;
            }
            foreach (Item item in _items)
            {
                if (item.Tween != null && !item.Tween.startupDone)
                {
                    item.Tween.isRelative = true;
                }
            }
        }

        internal override void Render(int loopIndex, float position)
        {
            if (_renderedLoop >= 0 && loopIndex > _renderedLoop)
            {
                // Finish the loop that was playing, then rewind the children if the next loop restarts.
                RenderTimeline(IsBackwards(_renderedLoop) ? 0f : _duration, true);
                if (!active || targetLost)
                {
                    return;
                }
                if (loopType != LoopType.Yoyo)
                {
                    RenderTimeline(0f, false);
                    foreach (Item item in _items)
                    {
                        item.Fired = false;
                    }
                }
            }
            _renderedLoop = loopIndex;
            float p = IsBackwards(loopIndex) ? _duration - position : position;
            if ((easeType != Ease.Linear || easeCurve != null) && _duration > 0f)
            {
                p = _duration * EaseFraction(p / _duration);
            }
            RenderTimeline(p, true);
        }

        internal override void RenderRewound()
        {
            RenderTimeline(0f, false);
            foreach (Item item in _items)
            {
                item.Fired = false;
            }
            _renderedLoop = 0;
        }

        private bool IsBackwards(int loopIndex)
        {
            return loopType == LoopType.Yoyo && loopIndex % 2 == 1;
        }

        /// <summary>Moves the timeline to p: the children between are set in time order (reverse order when going back).</summary>
        private void RenderTimeline(float p, bool callbacks)
        {
            p = Math.Max(0f, Math.Min(p, _duration));
            List<Item> items = new List<Item>(_items);
            if (p >= _timelinePosition)
            {
                foreach (Item item in items)
                {
                    if (!active || targetLost)
                    {
                        return;
                    }
                    if (item.Callback != null)
                    {
                        if (!item.Fired && item.Time <= p)
                        {
                            item.Fired = true;
                            if (callbacks)
                            {
                                Invoke(item.Callback);
                            }
                        }
                    }
                    else if (item.Time <= p || item.Tween.sequencePosition >= 0f)
                    {
                        item.Tween.GotoSequencePosition(p - item.Time, callbacks);
                    }
                }
            }
            else
            {
                for (int i = items.Count - 1; i >= 0; i--)
                {
                    if (!active || targetLost)
                    {
                        return;
                    }
                    Item item = items[i];
                    if (item.Callback != null)
                    {
                        if (item.Fired && item.Time > p)
                        {
                            item.Fired = false;
                        }
                    }
                    else if (item.Tween.sequencePosition >= 0f)
                    {
                        item.Tween.GotoSequencePosition(p - item.Time, callbacks);
                    }
                }
            }
            _timelinePosition = p;
        }

        internal override void Deactivate()
        {
            base.Deactivate();
            foreach (Item item in _items)
            {
                item.Tween?.Deactivate();
            }
        }

        private sealed class Item
        {
            internal float Time;
            internal readonly Tween Tween;
            internal readonly TweenCallback Callback;
            internal bool Fired;

            internal Item(float time, Tween tween, TweenCallback callback)
            {
                Time = time;
                Tween = tween;
                Callback = callback;
            }
        }
    }
}
