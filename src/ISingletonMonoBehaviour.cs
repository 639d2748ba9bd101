/*
 * Internal contract telling whether an object acts as the singleton.
 */
using UnityEngine;

internal interface ISingletonMonoBehaviour
{
    bool isSingletonObject { get; }
}
