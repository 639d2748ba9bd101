/*
 * Holds a board name and a bundle name, both set by the constructor.
 */
using UnityEngine;
using Mitosis;

public class BoardInfo
{
    public string Name;
    public string Bundle;
    public BoardInfo(string name, string bundle)
    {
        Name = name;
        Bundle = bundle;
    }
}
