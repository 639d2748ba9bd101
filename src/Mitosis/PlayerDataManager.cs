/*
 * Keeps one static player model that every caller shares, and loads it from a given object, JSON
 * text, the device file or defaults. Initialize runs CustomInitialize, which loads from the local
 * file and writes a default file if none exists. Every load path ends by starting inventory timers
 * and then applying the music and SFX volumes from the model. Settings toggles change the model
 * and request a delayed save. That save waits 2.5 s in a coroutine and then writes the file and
 * calls the server hook.
 */
using System;
using System.Collections;
using UnityEngine;
using Newtonsoft.Json;

namespace Mitosis
{
    /// <summary>
    /// To build a game using the Core, inherit BasePlayerDataManager and insert 
    /// your derivative of BasePlayerData
    /// </summary>
    public class PlayerDataManager : BaseManager<PlayerDataManager>
    {
        //The file name of the current Player data file
        public const string FILENAME_PLAYER_DATA = "PlayerData.json";

        /// <summary>
        /// Invoked only by OnLogUserDataComplete, and only when the save task finished
        /// successfully.
        /// </summary>
        public static Action OnPlayerDataSavedToServer;

        //Our coroutine reference for wait and save
        private Coroutine coroutine = null;

        /// <summary>
        /// Static, so the static helpers and every instance see the same model; it stays null until
        /// one of the load methods assigns it.
        /// </summary>
        public static BasePlayerModel BasePlayerModel
        {
            get;
            protected set;
        }
        public static void Initialize()
        {
            PlayerDataManager.Instance.CustomInitialize();
        }

        public void OverwritePlayerModel(BasePlayerModel argOtherPlayerModel)
        {
            BasePlayerModel = argOtherPlayerModel;
        }

        /// <summary>
        /// With wait=true, a 2.5 s timer starts only if none is pending, so several requests
        /// collapse into one save; e.g. three toggles within 1 s give a single save 2.5 s after the
        /// first. With wait=false, any pending timer is dropped and the save happens immediately.
        /// </summary>
        public void SaveData(bool wait = true)
        {
            if (wait)
            {
                if (coroutine == null)
                    coroutine = StartCoroutine(WaitAndSaveData());
            }
            else
            {
                if (coroutine != null)
                {
                    StopCoroutine(coroutine);
                    // Clearing the reference lets the next delayed request start a new timer.
                    coroutine = null;
                }

                SaveToLocal();
                SaveToServer();
            }
        }

        /// <summary>
        /// Overridable hook that runs right after each immediate local save; it does nothing here.
        /// </summary>
        protected virtual void SaveToServer()
        {
        }

        private IEnumerator WaitAndSaveData()
        {
            yield return new WaitForSeconds(2.5f);
            // Going through SaveData(false) clears the pending reference, so later delayed saves
            // can be scheduled again.
            SaveData(false);
        }

        /// <summary>
        /// Returns null when there is no manager instance, or when the model isn't a T, because the
        /// lookup uses an as cast.
        /// </summary>
        public static T GetPlayerDataProvider<T>() where T : class
        {
            if (PlayerDataManager.Instance == null)
                return null;
            else
                return PlayerDataManager.Instance.GetPlayerDataProviderInstance<T>();
        }
        public T GetPlayerDataProviderInstance<T>() where T : class
        {
            return BasePlayerModel as T;
        }

        public static T GetConcretePlayerModel<T>() where T : BasePlayerModel
        {
            if (PlayerDataManager.Instance == null)
                return null;
            else
                return PlayerDataManager.Instance.GetConcretePlayerModelInstance<T>();
        }

        public T GetConcretePlayerModelInstance<T>() where T : BasePlayerModel
        {
            return BasePlayerModel as T;
        }

        /// <summary>
        /// Completion callback for a save task: it logs the result and raises
        /// OnPlayerDataSavedToServer only on success.
        /// </summary>
        public void OnLogUserDataComplete(ITask task)
        {
            if (task.FinishingState == TaskUtil.FinishingState.Successful)
            {
                Log.Show(Log.PLAYER_DATA_CHANNEL, "Successfully saved Player Data", null);

                if (OnPlayerDataSavedToServer != null)
                    OnPlayerDataSavedToServer();
            }
            else
                Log.Show(Log.PLAYER_DATA_CHANNEL, "Failed saving Player Data", null);
        }

        /// <summary>
        /// Loads into the game's the last known user data
        /// </summary>
        /// <param name="data">The player data.</param>
        /// if a user data is not provided, the local user file on the device will be loaded.
        public virtual void Load(BasePlayerModel data = null)
        {
            // T is inferred as BasePlayerModel here, so a null argument reads the local file as a
            // plain BasePlayerModel.
            LoadData(data);
        }

        public void LoadData<T> (T data) where T : BasePlayerModel, new()
        {
            // For a non-null argument typed as T, the type test always passes, so only the null
            // check decides between adopting the data and reading the device file.
            if (data != null && data is T)
            {
                BasePlayerModel = data;
            }
            else
            {
                LoadFromLocal<T>();
            }

            // Timers start before settings are applied, and both use the model that was just
            // assigned.
            CheckAndStartInventoryTimers();

            UpdatePlayerSettings();
        }


        public BasePlayerModel GetBasePlayerModel()
        {
            return BasePlayerModel;
        }

        public void LoadFromDefaultData<T>() where T: BasePlayerModel, new()
        {
            BasePlayerModel = new T();

            CheckAndStartInventoryTimers();
            UpdatePlayerSettings();
        }

        /// <summary>
        /// When no file exists, a new default model is built and written to the device at once.
        /// </summary>
        public void LoadFromLocal<T>() where T : BasePlayerModel, new()
        {
            if (DataManager.DeviceFileExists(PlayerDataManager.FILENAME_PLAYER_DATA))
            {
                BasePlayerModel = DataManager.LoadJsonFromDevice<T>(PlayerDataManager.FILENAME_PLAYER_DATA);
                CheckAndStartInventoryTimers();
                UpdatePlayerSettings();
            }
            else
            {
                LoadFromDefaultData<T>();
                SaveToLocal();
            }
        }

        /// <summary>
        /// Maps each flag to a volume, with enabled giving 1 and disabled giving 0, for the Music
        /// and SFX categories.
        /// </summary>
        private void UpdatePlayerSettings()
        {
            BasePlayerModel playerModel = PlayerDataManager.Instance.GetBasePlayerModel();
            AudioController.SetCategoryVolume("Music", playerModel.MusicEnabled ? 1f : 0f);
            AudioController.SetCategoryVolume("SFX", playerModel.SFXEnabled ? 1f : 0f);
     
        }

        public virtual void LoadJsonData<T>(string jsonData) where T : BasePlayerModel
        {
            // TypeNameHandling.None ignores type metadata in the JSON, so the object is built
            // exactly as T.
            T newPlayerModel = JsonConvert.DeserializeObject<T>(jsonData, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.None });
            // A null result, e.g. from the JSON text null, keeps the current model, but timers and
            // settings are still re-applied below.
            if (newPlayerModel != null)
            {
                BasePlayerModel = newPlayerModel;
            }

            CheckAndStartInventoryTimers();

            UpdatePlayerSettings();
        }

        public virtual void CheckAndStartInventoryTimers()
        {

        }
        /// <summary>
        /// Saves the user's data to the local storage.
        /// </summary>
        public void SaveToLocal()
        {
            // Does nothing when no model is loaded; otherwise it stamps local time on the model
            // before writing.
            if (BasePlayerModel != null)
            {
                BasePlayerModel.lastClientSaveTimestamp = DateTime.Now;
                DataManager.SaveJsonToDevice(BasePlayerModel, PlayerDataManager.FILENAME_PLAYER_DATA); 
            }
        }

        public static bool DoesPlayerDataFileExist()
        {
            return DataManager.DeviceFileExists(PlayerDataManager.FILENAME_PLAYER_DATA);
        }

        public void ToggleNotifsEnabled()
        {
            BasePlayerModel.ToggleNotifsEnabled();
            // The toggles request the delayed save, so rapid changes produce one write.
            SaveData(true);
        }

        public void ToggleMusicEnabled()
        {
            BasePlayerModel.ToggleMusicEnabled();


            SaveData(true);
        }

        public void ToggleSFXEnabled()
        {
            BasePlayerModel.ToggleSFXEnabled();
            SaveData(true);
        }

        public void ToggleCinematicsEnabled()
        {
            BasePlayerModel.ToggleCinematicsEnabled();
            SaveData(true);
        }

        public void UpdateClientVersion()
        {
            BasePlayerModel.ClientSaveDataVersion = Application.version;
            SaveData(true);
        }

        public void ResetAdWatchCooldown(float cooldownTime = 0f)
        {
            // Sets the timestamp to UTC now plus cooldownTime seconds, e.g. 30 gives now + 30 s
            // and the default gives now; no save is requested.
            BasePlayerModel.AdWatchTimestamp = DateTime.UtcNow.AddSeconds(cooldownTime);
        }

        public void ResetAdDismissCooldown(float cooldownTime = 0f)
        {
            BasePlayerModel.AdDismissTimestamp = DateTime.UtcNow.AddSeconds(cooldownTime);
        } 

        protected virtual void CustomInitialize()
        {

            // The default startup loads a plain BasePlayerModel; overriding this method lets
            // another model type be loaded.
            LoadFromLocal<BasePlayerModel>();
            
        }

        protected override void CustomDispose()
        {

        }
    }
}
