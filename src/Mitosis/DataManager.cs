/*
 * Holds the app configuration in static state and routes server payloads to registered handlers by
 * their kind string. Initialize must run first: it loads the AppConfig JSON from Resources, and
 * every config accessor plus the JSON device methods dereference AppConfigModel, so calling them
 * before Initialize or after CustomDispose throws a NullReferenceException. Device persistence
 * writes under Application.persistentDataPath, either as indented plain JSON or, when
 * EncryptJsonOnDevice is set, as an encrypted string wrapped by BinaryFormatter. Scene helpers
 * wrap SceneManager and run coroutines on the singleton instance so callers get a completion
 * callback.
 */
namespace Mitosis
{
	using System;
	using System.IO;
	using System.Collections;
	using System.Collections.Generic;
	using System.Runtime.Serialization.Formatters.Binary;
	using UnityEngine;
	using UnityEngine.SceneManagement;
	using Newtonsoft.Json;
	using static Core;

    public class DataManager : BaseManager<DataManager>
    {
		public const string APP_CONFIG_NAME = "AppConfig";
		public const string DEPLOYMENT_PATH = "Deployment";

		/// <summary>
		/// Two registries keyed by payload kind, one for delegates and one for handler objects;
		/// being static, registrations outlive any single instance until CustomDispose clears them.
		/// </summary>
		private static Dictionary<string, JsonRawDataHandler> _dataHandlerFunctions = new Dictionary<string, JsonRawDataHandler>();
		private static Dictionary<string, IEndpointPayloadHandler> _dataHandlerClasses = new Dictionary<string, IEndpointPayloadHandler>();

		public static AppConfigModel AppConfigModel { get; protected set; }

		public static string DefaultBackendUrl
		{
			get { return AppConfigModel.DefaultBackendUrl; }
		}

		public static string BackupBackendUrl
		{
			get { return AppConfigModel.BackupBackendUrl; }
		}

		public static string AuthorizationToken
		{
			get { return AppConfigModel.ServerAuthToken; }
		}

		public static int CodeMajorVersion
		{
			get { return AppConfigModel.CodeMajorVersion; }
		}

		public static int CodeMinorVersion
		{
			get { return AppConfigModel.CodeMinorVersion; }
		}

		public static int CodeBuildNumber
		{
			get { return AppConfigModel.CodeBuildNumber; }
		}

		public DataManager()
		{
		}

		public static void Initialize(EditorServerConfig serverConfig, EditorBundleConfig bundleConfig)
		{

			// Resources.Load expects a path relative to a Resources folder with no file extension,
			// so the asset is looked up as Deployment/AppConfig.
			string appConfigPath = Path.Combine(DEPLOYMENT_PATH, APP_CONFIG_NAME);
			AppConfigModel = LoadJsonResource<AppConfigModel>(appConfigPath);
            if(AppConfigModel == null)
            {
                throw new Exception("DataManager.Initialize: Application config not found: " + APP_CONFIG_NAME);
            }

			Log.Show(Log.DATA_MANAGER_CHANNEL, string.Format("[DataManager] Version {0}.{1}.{2} ", AppConfigModel.CodeMajorVersion, AppConfigModel.CodeMinorVersion, AppConfigModel.CodeBuildNumber));

			// CustomInitialize is virtual and empty here, so subclasses of the singleton run their
			// own setup only after the config is available.
			Instance.CustomInitialize();
		}

		/// <summary>
		/// Resets all static state so a later Initialize starts with empty registries.
		/// </summary>
		protected override void CustomDispose()
		{
			AppConfigModel = null;
			_dataHandlerFunctions.Clear();
			_dataHandlerClasses.Clear();
		}

		protected virtual void CustomInitialize()
		{
		}

		/// <summary>
		/// The first registration for a tag wins: a second call with the same tag is ignored rather
		/// than replacing the handler, so callers must unregister before re-registering.
		/// </summary>
		public static void RegisterRawDataHandler(string tag, JsonRawDataHandler handler)
		{
			if(!_dataHandlerFunctions.ContainsKey(tag))
			{
				_dataHandlerFunctions.Add(tag, handler);
			}
		}

		/// <summary>
		/// Handler objects live in a separate table, so one tag can have both a delegate and an
		/// object registered.
		/// </summary>
		public static void RegisterRawDataHandler(string tag, IEndpointPayloadHandler handler)
		{
			if (!_dataHandlerClasses.ContainsKey(tag))
			{
				_dataHandlerClasses.Add(tag, handler);
			}
		}

		public static void UnregisterRawDataHandler(string tag)
		{
			if(_dataHandlerFunctions.ContainsKey(tag))
			{
				_dataHandlerFunctions.Remove(tag);
			}
			if (_dataHandlerClasses.ContainsKey(tag))
			{
				_dataHandlerClasses.Remove(tag);
			}
		}

		/// <summary>
		/// A delegate registered for payload.kind takes precedence, and the object handler is
		/// consulted only when no delegate exists; a null payload or an unregistered kind is
		/// dropped without error. Example: with kind "gift" in both tables, only the delegate runs.
		/// </summary>
		public static void ProcessRawData(IResponseData payload)
		{
			if (payload != null)
			{
				if (_dataHandlerFunctions.ContainsKey(payload.kind))
				{
					_dataHandlerFunctions[payload.kind].Invoke(payload);
				}
				else if (_dataHandlerClasses.ContainsKey(payload.kind))
				{
					_dataHandlerClasses[payload.kind].HandlePayload(payload);
				}
			}
		}

		/// <summary>
		/// TypeNameHandling.Auto lets bundled JSON carry $type entries, so polymorphic fields
		/// deserialize to their concrete classes; device JSON is read with None instead.
		/// </summary>
		protected static JsonSerializerSettings JSON_AUTO = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };

		/// <summary>
		/// With required true, a missing asset or text that deserializes to null (such as the
		/// literal null) throws; with required false, both cases return null. Malformed JSON throws
		/// from JsonConvert either way.
		/// </summary>
		public static K LoadJsonResource<K>(string resourceRelativePath, bool required = true) where K : class
		{
			TextAsset tempJson = Resources.Load(resourceRelativePath) as TextAsset;
			if(tempJson == null)
			{
				if(required)
					throw new Exception("DataManager.TryLoadJsonResource: Required Json Resource is missing: " + resourceRelativePath);
				else
					return null;
			}
			K tempObject = JsonConvert.DeserializeObject<K>(tempJson.text, JSON_AUTO);
			if(tempObject == null)
			{
				if(required)
					throw new Exception("DataManager.TryLoadJsonResource: Required Json Resource is corrupt: " + resourceRelativePath);
				else
					return null;
			}
			return tempObject;
		}

        public static bool DeviceFileExists(string fileNameWithExtension)
        {
            return File.Exists(GetFullDevicePath(fileNameWithExtension));
        }

		/// <summary>
		/// Must read with the same EncryptJsonOnDevice setting the file was saved with, since
		/// encrypted saves are a BinaryFormatter-wrapped string and plain saves are raw text. A
		/// missing file throws, so callers can check DeviceFileExists first.
		/// </summary>
		public static K LoadJsonFromDevice<K>(string fileNameWithExtension) where K : class
		{
			string jsonString = null;
			if(AppConfigModel.EncryptJsonOnDevice)
			{
				jsonString = LoadObjectFromDevice<string>(fileNameWithExtension);
				jsonString = Encryption.DecryptString(jsonString, "ENCRYPTION_KEY_PLACEHOLDER", "ENCRYPTION_IV_PLACEHOLDER");
			}
			else
			{
				string fullPath = GetFullDevicePath(fileNameWithExtension);
				jsonString = File.ReadAllText(fullPath);
			}
			// TypeNameHandling.None ignores any $type metadata in the file, so the declared member
			// types of K decide the result.
			K tempObject = JsonConvert.DeserializeObject<K>(jsonString, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.None });
			return tempObject;
		}

		public static K LoadObjectFromDevice<K>(string fileNameWithExtension) where K : class
		{
            string fullPath = GetFullDevicePath(fileNameWithExtension);
            BinaryFormatter bf = new BinaryFormatter();
            FileStream file = File.Open(fullPath, FileMode.Open);
            K data = ((K)bf.Deserialize(file));
            file.Close();
            return data;
		}

		/// <summary>
		/// The encrypted path serializes compactly before encrypting. The plain path uses
		/// File.WriteAllText, which, unlike SaveObjectToDevice, does not create missing folders.
		/// </summary>
		public static void SaveJsonToDevice(object jsonObject, string fileNameWithExtension)
		{
			string jsonString = null;
			if(AppConfigModel.EncryptJsonOnDevice)
			{
				jsonString = JsonConvert.SerializeObject(jsonObject, Formatting.None);
				jsonString = Encryption.EncryptString(jsonString, "ENCRYPTION_KEY_PLACEHOLDER", "ENCRYPTION_IV_PLACEHOLDER");
				SaveObjectToDevice(jsonString, fileNameWithExtension);
			}
			else
			{
				jsonString = JsonConvert.SerializeObject(jsonObject, Formatting.Indented);
                string fullPath = GetFullDevicePath(fileNameWithExtension);
                File.WriteAllText(fullPath, jsonString);
			}
		}

		public static void SaveObjectToDevice(object someObject, string fileNameWithExtension)
		{
            string fullPath = GetFullDevicePath(fileNameWithExtension);
            // Creates nested folders when the name contains a subpath, e.g. "saves/player.dat".
            if (!Directory.Exists(Path.GetDirectoryName(fullPath)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
            }
            BinaryFormatter bf = new BinaryFormatter();
            FileStream file = File.Open(fullPath, FileMode.OpenOrCreate);
            bf.Serialize(file, someObject);
            file.Close();
		}

		public static void DeleteFileFromDevice(string fileNameWithExtension)
		{
			File.Delete(GetFullDevicePath(fileNameWithExtension));
		}

        #region Scene Management

        /// <summary>
        /// Loads the scene.
        /// </summary>
        /// <param name="name">Name.</param>
        /// <param name="mode">Mode.</param>
        public static void LoadScene(string name, LoadSceneMode mode)
        {
            SceneManager.LoadScene(name, mode);
        }

        /// <summary>
        /// Loads the scene async.
        /// </summary>
        /// <returns>The scene async.</returns>
        /// <param name="name">Name.</param>
        /// <param name="additive">If set to <c>true</c> the scene is loaded additively.</param>
        /// <param name="completionCallback">Completion callback.</param>
        public static void LoadSceneAsync(string name, bool additive, Action completionCallback = null)
        {
            // additive true maps to LoadSceneMode.Additive; false maps to Single, which replaces
            // the loaded scenes.
            Instance.StartCoroutine(InternalLoadSceneAsync(name, additive ? LoadSceneMode.Additive : LoadSceneMode.Single, completionCallback));
        }

        /// <summary>
        /// Load Scene async.
        /// </summary>
        /// <returns>The scene async.</returns>
        /// <param name="name">Name.</param>
        /// <param name="mode">Mode.</param>
        /// <param name="completionCallback">Coroutine callback.</param>
        protected static IEnumerator InternalLoadSceneAsync(string name, LoadSceneMode mode, Action completionCallback = null)
        {
			Log.Show(Log.DATA_MANAGER_CHANNEL,"SCENE A >>> " + name);
            AsyncOperation asyncLoad = SceneManager.LoadSceneAsync(name, mode);
			Log.Show(Log.DATA_MANAGER_CHANNEL,"SCENE B >>> " + name);

            // Polls once per frame, and the callback runs only once the operation reports isDone.
            while (!asyncLoad.isDone)
            {
                yield return null;
            }

            if (completionCallback != null)
            {
                completionCallback();
            }
			Log.Show(Log.DATA_MANAGER_CHANNEL,"SCENE C >>> " + name);
        }

        /// <summary>
        /// Unloads the scene async.
        /// </summary>
        /// <returns>The scene async.</returns>
        /// <param name="name">Name.</param>
        /// <remarks> This can remove a scene as long as its name contains the provided argument, 
        /// it also checks if there are any of the scene in the stack of Scene is that still loaded.</remarks>
        public static void UnloadSceneAsync(string name, System.Action completionCallback = null)
        {
            // Matches by substring and takes the first scene in SceneManager order whose name
            // contains the argument, so "Menu" would match "MainMenu".
            string actualSceneName = string.Empty;
			for (int i = 0; i < SceneManager.sceneCount; i++)
			{
                Scene tempScene = SceneManager.GetSceneAt(i);
				if (tempScene.name.Contains(name))
                {
					actualSceneName = tempScene.name;
					break;
				}
			}

			// When nothing matched, actualSceneName stays empty, GetSceneByName yields a scene
			// with isLoaded false, and the callback fires synchronously; the same happens for a
			// matched scene that is not loaded.
			if (!SceneManager.GetSceneByName(actualSceneName).isLoaded)
			{
				if (completionCallback != null)
				{
					completionCallback();
				}
			}
			else
			{
				Instance.StartCoroutine(InternalUnoadSceneAsync(actualSceneName, completionCallback));
			}
		}

        /// <summary>
        /// Internals the unoad scene async.
        /// </summary>
        /// <returns>The unoad scene async.</returns>
        /// <param name="name">Name.</param>
        /// <param name="completionCallback">Completion callback.</param>
        protected static IEnumerator InternalUnoadSceneAsync(string name, System.Action completionCallback = null)
        {
            AsyncOperation asyncUnload = SceneManager.UnloadSceneAsync(name);

			while (!asyncUnload.isDone)
			{
				yield return null;
			}

			if (completionCallback != null)
			{
				completionCallback();
			}
        }

        #endregion

		public static string GetFullDevicePath(string fileNameWithExtension)
		{
			// Path.Combine discards the first part when the second is rooted, so only relative
			// names land under persistentDataPath.
			string fullPath = Path.Combine(Application.persistentDataPath, fileNameWithExtension);
			return fullPath;
		}

		/// <summary>
		/// Signature of the handlers stored in _dataHandlerFunctions and invoked by ProcessRawData.
		/// </summary>
		public delegate void JsonRawDataHandler(IResponseData jsonPayload);
    }
}
