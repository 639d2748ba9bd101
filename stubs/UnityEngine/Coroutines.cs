// Stand-in for Unity's coroutines and yield instructions, stepped by StandInPlayer's frame loop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;
        public WaitForSeconds(float seconds) { Seconds = seconds; }
    }

    public class WaitForEndOfFrame : YieldInstruction { }
    public class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float _until;
        public WaitForSecondsRealtime(float time) { _until = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting { get { return Time.realtimeSinceStartup < _until; } }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> _predicate;
        public WaitUntil(Func<bool> predicate) { _predicate = predicate; }
        public override bool keepWaiting { get { return !_predicate(); } }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> _predicate;
        public WaitWhile(Func<bool> predicate) { _predicate = predicate; }
        public override bool keepWaiting { get { return _predicate(); } }
    }

    public partial class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        internal void Complete()
        {
            if (isDone) return;
            isDone = true;
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Phase { Start, Update, EndOfFrame }

        readonly MonoBehaviour _owner;
        readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        object _waitingOn;
        float _waitUntil;
        int _yieldedFrame = -1;
        internal bool Done { get; private set; }

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            _owner = owner;
            _stack.Push(routine);
        }

        internal void Stop()
        {
            Done = true;
            _owner.Coroutines.Remove(this);
        }

        bool StillWaiting(Phase phase)
        {
            if (phase == Phase.Update && _yieldedFrame == Time.frameCount && !(_waitingOn is Coroutine || _waitingOn is AsyncOperation)) return true;
            switch (_waitingOn)
            {
                case null: return phase != Phase.Update;
                case WaitForEndOfFrame _: return phase != Phase.EndOfFrame;
                case WaitForSeconds _: return phase != Phase.Update || Time.time < _waitUntil;
                case Coroutine co: return !co.Done;
                case AsyncOperation op: return !op.isDone;
                // Any other yield, WaitForFixedUpdate included, resumes on the next Update here;
                // Unity resumes WaitForFixedUpdate after the physics step.
                default: return phase != Phase.Update;
            }
        }

        internal void Step(Phase phase)
        {
            if (Done) return;
            if (phase != Phase.Start && StillWaiting(phase)) return;
            _waitingOn = null;
            while (_stack.Count > 0)
            {
                IEnumerator top = _stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Stop(); return; }
                if (Done) return;
                if (!more) { _stack.Pop(); continue; }
                object y = top.Current;
                if (y is IEnumerator nested && !(y is CustomYieldInstruction)) { _stack.Push(nested); continue; }
                if (y is CustomYieldInstruction custom)
                {
                    if (!custom.keepWaiting) continue;
                    _stack.Push(custom);
                    _waitingOn = null;
                    _yieldedFrame = Time.frameCount;
                    return;
                }
                _waitingOn = y;
                _yieldedFrame = Time.frameCount;
                if (y is WaitForSeconds wait) _waitUntil = Time.time + wait.Seconds;
                return;
            }
            Stop();
        }
    }
}
