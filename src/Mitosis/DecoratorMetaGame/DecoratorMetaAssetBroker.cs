/*
 * Empty class with no fields or methods.
 */
using UnityEngine;

namespace Mitosis.DecoratorMetaGame
{
    public class DecoratorMetaAssetBroker
    {
    }
}
