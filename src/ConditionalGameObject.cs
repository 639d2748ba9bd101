/*
 * Shows or hides a list of GameObjects from one Condition result, evaluated on Start and on each
 * later enable; each entry can invert the result it receives.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Mitosis;
using System;

public class ConditionalGameObject : MonoBehaviour
{
    public Condition EnableCondition;
    public List<ConditionalGameObjectModel> Objects = new List<ConditionalGameObjectModel>();
    
    private bool _isStarted;

    public ConditionalGameObject()
    {
        EnableCondition = new Condition();
    }

    void Start()
    {
        _isStarted = true;
        Evaluate();
    }

    void OnEnable()
    {
        // Unity runs the first OnEnable before Start, so skipping it means the condition is
        // evaluated only once at startup.
        if (_isStarted)
        {
            Evaluate();
        }
    }

    private void Evaluate()
    {
        bool EnableValue = EnableCondition.Evaluate();

        foreach (ConditionalGameObjectModel Item in Objects)
        {
            Item.Swap(EnableValue);
        }
    }
}

[Serializable]
public class ConditionalGameObjectModel
{
    public GameObject Object;
    public bool Inverted;

    public void Swap(bool conditionValue)
    {
        if (Object != null)
        {
            // Inverted flips the result, so a true condition deactivates an inverted object.
            Object.SetActive(Inverted ? !conditionValue : conditionValue);
        }
    }
}
