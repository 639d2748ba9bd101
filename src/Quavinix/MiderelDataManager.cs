/*
 * A DataManager subclass that adds no members of its own.
 */
using UnityEngine;
using Mitosis;

namespace Quavinix
{
    public class MiderelDataManager : DataManager
    {
    }
}
