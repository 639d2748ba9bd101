/*
 * Loads a TextAsset from Resources by name and deserializes its text as JSON into T, honoring
 * $type hints for polymorphic members.
 */
using UnityEngine;
using Newtonsoft.Json;

namespace Quavinix
{
	public static class LoadUtil
	{
		public static T DeserializeResource<T>(string resourceName)
		{
			TextAsset uaFile = Resources.Load<TextAsset>(resourceName);
			T data = JsonConvert.DeserializeObject<T>(uaFile.text, new JsonSerializerSettings
			{
				TypeNameHandling = TypeNameHandling.Auto
			});

			return data;
		}
	}
}
