/*
 * Its static Initialize accepts the global model and does nothing with it.
 */
using UnityEngine;
using Mitosis;

public class StubMatch3Data
{
    public StubMatch3Data()
    {
    }

    public static void Initialize(IGameGlobalModel global)
    {
    }
}
