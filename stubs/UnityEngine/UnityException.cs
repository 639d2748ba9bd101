// Stand-in for Unity's UnityException: the exception the engine throws for misuse of its API.
using System;

namespace UnityEngine
{
    public class UnityException : Exception
    {
    }
}
