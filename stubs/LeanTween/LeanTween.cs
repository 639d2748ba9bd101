// Stand-in for the LeanTween tweening library: the calls the game makes, as plain tweens that a
// hidden object advances by Time.deltaTime each frame.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Only linear and cubic ease-out exist here; LeanTween itself offers many more ease types.
/// </summary>
public enum LeanTweenType { linear, easeOutCubic }

public class LTDescr
{
    internal GameObject Target;
    internal Action<float> Apply;
    internal float Duration, Passed;
    LeanTweenType _ease = LeanTweenType.linear;
    Action<float> _onUpdateFloat;
    Action<Color> _onUpdateColor;
    Action _onComplete;

    public LTDescr setOnUpdate(Action<float> onUpdate) { _onUpdateFloat = onUpdate; return this; }
    public LTDescr setOnUpdate(Action<Color> onUpdate) { _onUpdateColor = onUpdate; return this; }
    public LTDescr setEase(LeanTweenType ease) { _ease = ease; return this; }
    public LTDescr setOnComplete(Action onComplete) { _onComplete = onComplete; return this; }

    internal void Update(float value) { _onUpdateFloat?.Invoke(value); }
    internal void Update(Color value) { _onUpdateColor?.Invoke(value); }

    // Advances by dt; true once finished (or its object is gone).
    internal bool Advance(float dt)
    {
        if (Target == null) return true;
        Passed = Mathf.Min(Passed + dt, Duration);
        float t = Duration > 0f ? Passed / Duration : 1f;
        Apply(_ease == LeanTweenType.easeOutCubic ? 1f - (1f - t) * (1f - t) * (1f - t) : t);
        if (Passed < Duration) return false;
        _onComplete?.Invoke();
        return true;
    }
}

public static class LeanTween
{
    class Runner : MonoBehaviour
    {
        internal readonly List<LTDescr> Tweens = new List<LTDescr>();

        void Update()
        {
            foreach (LTDescr tween in Tweens.ToArray())
                if (tween.Advance(Time.deltaTime)) Tweens.Remove(tween);
        }
    }

    static Runner _runner;

    static LTDescr Add(GameObject target, float time, Action<LTDescr, float> apply)
    {
        if (_runner == null)
        {
            var go = new GameObject("~LeanTween");
            UnityEngine.Object.DontDestroyOnLoad(go);
            _runner = go.AddComponent<Runner>();
        }
        var tween = new LTDescr { Target = target ?? _runner.gameObject, Duration = time };
        tween.Apply = ratio => apply(tween, ratio);
        _runner.Tweens.Add(tween);
        return tween;
    }

    // Drops the object's running tweens without completing them.
    public static void cancel(GameObject gameObject)
    {
        if (_runner != null) _runner.Tweens.RemoveAll(tween => tween.Target == gameObject);
    }

    public static LTDescr value(float from, float to, float time)
    {
        return Add(null, time, (tween, ratio) => tween.Update(Mathf.Lerp(from, to, ratio)));
    }

    public static LTDescr value(GameObject gameObject, Color from, Color to, float time)
    {
        return Add(gameObject, time, (tween, ratio) => tween.Update(Color.Lerp(from, to, ratio)));
    }

    public static LTDescr rotateLocal(GameObject gameObject, Vector3 to, float time)
    {
        Vector3 from = gameObject.transform.localEulerAngles;
        return Add(gameObject, time, (tween, ratio) => gameObject.transform.localEulerAngles = Vector3.Lerp(from, to, ratio));
    }

    public static LTDescr rotateAround(GameObject gameObject, Vector3 axis, float add, float time)
    {
        Quaternion from = gameObject.transform.localRotation;
        return Add(gameObject, time, (tween, ratio) => gameObject.transform.localRotation = from * Quaternion.AngleAxis(add * ratio, axis));
    }
}
