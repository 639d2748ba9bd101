/*
 * Serializable AppConfigModel subclass that adds no members of its own.
 */
using System;
using Newtonsoft.Json;
using Mitosis;

namespace Mitosis.Miderel
{
    [Serializable]
    public class MiderelAppConfigModel : AppConfigModel
    {
        public MiderelAppConfigModel()
        {
        }
    }
}
