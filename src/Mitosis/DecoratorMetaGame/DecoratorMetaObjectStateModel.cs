/*
 * Serializable holder for one object state key, empty by default.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine;

namespace Mitosis.DecoratorMetaGame
{
    [System.Serializable]
    public class DecoratorMetaObjectStateModel
    {
        public string StateKey = string.Empty;
    }
}
