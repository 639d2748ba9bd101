/*
 * Turns a component and a method name into a bool-returning delegate, builds it lazily, and
 * evaluates it; it yields false when nothing can be bound.
 */
using System;
using UnityEngine;

public delegate bool ConditionMethodDelegate();

[Serializable]
public class Condition
{
    public GameObject TargetObject;
    public Component TargetComponent;
    public string TargetMethodName;

    private ConditionMethodDelegate _func;

    public bool Evaluate()
    {
        // Binding is retried on every call while _func is still null, so a component or method
        // name assigned later still takes effect.
        if (_func == null)
        {
            CreateConditionMethod();
        }

        if (_func != null)
        {
            return _func();
        }

        return false;
    }

    private void CreateConditionMethod()
    {
        if (TargetComponent != null && !String.IsNullOrEmpty(TargetMethodName))
        {
            _func = (ConditionMethodDelegate) Delegate.CreateDelegate(typeof(ConditionMethodDelegate), TargetComponent, TargetMethodName);
        }
    }
}
