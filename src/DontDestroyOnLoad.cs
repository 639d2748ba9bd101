/*
 * Keeps this component's GameObject alive across scene loads from Awake.
 */
using UnityEngine;
using Mitosis;

public class DontDestroyOnLoad : MonoBehaviour 
{
    void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }
}
