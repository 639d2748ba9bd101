/*
 * Contract for a runnable task that reports float progress and raises an event on completion.
 */
using System;
using UnityEngine;

public interface IFutureCompletable
{
    event Action OnTaskCompletedForFuture;
    void Run();
    float GetProgress();
}
