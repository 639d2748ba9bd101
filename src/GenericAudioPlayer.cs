/*
 * Plays sound effects stored in asset bundles through one scene-persistent instance. Awake stores
 * the component as the static instance that the static entry points need. PlaySFX searches the
 * configured bundle list in order, and the two LoadAndPlay methods each use one named bundle. An
 * asset is played as a prefab carrying a BundledAudioItem, which is registered with the
 * AudioController's categories first; failing that, it is played as a raw AudioClip once on the
 * global source. Copies made by LoadAndPlaySFX stay under the AudioController until
 * ClearAudioControllerChildren removes them.
 */
using Mitosis;
using UnityEngine;

public class GenericAudioPlayer : MonoBehaviour
{
	/// <summary>
	/// A name passed to PlaySFX is used unchanged as the asset name inside each bundle, so these
	/// constants must match asset names exactly.
	/// </summary>
	public const string SFX_EVENT_PREFIX = "SFX_";

	public const string SFX_EVENT_UI_GENERIC_CONFIRM = "SFX_ui_generic_confirmation";
	public const string SFX_EVENT_UI_GENERIC_X_TO_CLOSE = "SFX_ui_generic_x_to_close";

	public const string SFX_EVENT_BOMB_LINEAR_GENERIC = "SFX_bomb_linear_generic";
	public const string SFX_EVENT_BOMB_RADIAL = "SFX_bomb_radial";
	public const string SFX_EVENT_BOMB_RAINBOW = "SFX_bomb_rainbow";
	
	public const string SFX_EVENT_BOMB_LINEAR_LINEAR = "SFX_bomb_linear_to_linear";
	public const string SFX_EVENT_BOMB_LINEAR_RADIAL = "SFX_bomb_linear_to_radial";
	public const string SFX_EVENT_BOMB_RADIAL_RADIAL = "SFX_bomb_radial_to_radial"; 
	public const string SFX_EVENT_BOMB_RAINBOW_MERGE_GENERIC = "SFX_bomb_rainbow_merge_generic";
	public const string SFX_EVENT_BOMB_RAINBOW_RAINBOW = "SFX_bomb_rainbow_to_rainbow";

	public const string SFX_EVENT_SLINGSHOT_ARM = "SFX_slingshot_arm";
	public const string SFX_EVENT_SLINGSHOT_USE = "SFX_slingshot_use";
	public const string SFX_EVENT_SHUFFLE_ARM = "SFX_shuffle_arm";
	public const string SFX_EVENT_SHUFFLE_USE = "SFX_shuffle_use";
	public const string SFX_EVENT_BOMB_RAINBOW_EXPLOSION = "SFX_bomb_rainbow_explosion";

	public const string SFX_EVENT_CARPET_SPAWN = "SFX_carpet_spawn";
	public const string SFX_EVENT_CARPET_COMPLETE = "SFX_carpet_complete";

	public const string SFX_EVENT_BOMB_FINALE = "SFX_bomb_finale";

	public const string SFX_EVENT_INCREMENT_GET = "SFX_increment_get";

	public const string SFX_SPECIAL_EMIT = "SFX_special_emit";

	public const string SFX_EVENT_TELEPORT = "SFX_teleport";

    public const string SFX_EVENT_EXTRA_MOVES_TO_BOMBS = "SFX_extra_moves_to_bombs";

	public const string SFX_EVENT_WIDGET_COMPLETE_DAISY = "SFX_widget_complete_daisy";
	public const string SFX_EVENT_WIDGET_COMPLETE_MIDEREL = "SFX_widget_complete_miderel";
	public const string SFX_EVENT_WIDGET_COMPLETE_OZZY = "SFX_widget_complete_ozzy";
	public const string SFX_EVENT_WIDGET_COMPLETE_GENERIC = "SFX_widget_complete_generic";

	public const string SFX_EVENT_WIDGET_INCREMENT_DAISY = "SFX_widget_increment_daisy";
	public const string SFX_EVENT_WIDGET_INCREMENT_MIDEREL = "SFX_widget_increment_miderel";
	public const string SFX_EVENT_WIDGET_INCREMENT_OZZY = "SFX_widget_increment_ozzy";
	
	public const string SFX_EVENT_SUFFIX_UI_SHOW = "_Show";

	/// <summary>
	/// Bundle names that PlaySFX searches from first to last. Only the first bundle that is loaded
	/// and holds the asset is used, so this order decides which copy plays when several bundles
	/// share a name.
	/// </summary>
	public string[] bundlesWithGenericAudio;

    /// <summary>
    /// Set by Awake, so if several components wake, the last one wins. While it is null, PlaySFX
    /// and both LoadAndPlay methods only log a warning.
    /// </summary>
    private static GenericAudioPlayer Instance;

	private void Awake()
	{
		// DontDestroyOnLoad keeps this object, and so Instance, alive across scene loads. Clearing
		// ignoreListenerPause makes the AudioController's own source pause along with
		// AudioListener.pause. The null checks skip this when no controller or source exists yet.
		Instance = this;
	    DontDestroyOnLoad(gameObject);
	    if (SingletonMonoBehaviour<AudioController>.Instance != null && 
	        SingletonMonoBehaviour<AudioController>.Instance.GetComponent<AudioSource>() != null)
	    {
	        SingletonMonoBehaviour<AudioController>.Instance.GetComponent<AudioSource>().ignoreListenerPause = false;
        }
	}

	public static void PlaySFX(string argsSFXEventName)
	{
        if (Instance != null)
        {
            Instance.PlaySFX_Internal(argsSFXEventName);
        }
        else
        {
            Debug.LogWarning("GenericAudioPlayer instance is null");
        }
	    
	}

	/// <summary>
	/// Expects the asset to be a prefab with a BundledAudioItem. The copy is parented under the
	/// AudioController and kept, and playback is requested by the asset name, so the registered
	/// item must carry that same name. A bundle that is missing or lacks the asset logs the
	/// instance-null warning and plays nothing.
	/// </summary>
	public static void LoadAndPlaySFX(string bundleName, string argAudioName)
	{
        if (Instance != null && Mitosis.AssetManager.Instance.IsBundleLoaded(bundleName) &&
            Mitosis.AssetManager.DoesBundleContainAsset(bundleName, argAudioName))
        {
            var gameObject = Mitosis.AssetManager.LoadAsset(bundleName, argAudioName);
            var audioItem = Instantiate(gameObject, SingletonMonoBehaviour<AudioController>.Instance.transform).GetComponent<BundledAudioItem>();
            audioItem.AddToCategory();
            AudioController.Play(argAudioName);
        }
        else
        {
            Debug.LogWarning("GenericAudioPlayer instance is null");
        }
    }

	/// <summary>
	/// Uses the same load-and-play logic as PlaySFX_Internal but on a single given bundle, with the
	/// sound placed at the player instance. A missing bundle or asset plays nothing and logs
	/// nothing.
	/// </summary>
	public static void LoadAndPlaySFXWithClipFallback(string bundleName, string argAudioName)
	{
		if (Instance != null)
		{
			AudioClip audioClipInfo = null;
			GameObject audioPrefab = null;
			BundledAudioItem audioItem = null;
			if (AssetManager.Instance.IsBundleLoaded(bundleName) &&
				AssetManager.DoesBundleContainAsset(bundleName, argAudioName))
			{
				UnityEngine.Object loadedAsset = AssetManager.LoadAsset<UnityEngine.Object>(bundleName, argAudioName);
				// Only GameObject assets are instantiated. Any other asset type leaves audioPrefab
				// null and falls through to the AudioClip path below.
				audioPrefab = loadedAsset is GameObject ? Instantiate(loadedAsset) as GameObject : null;

				if (audioPrefab != null)
				{
					audioItem = audioPrefab.GetComponent<BundledAudioItem>();
				}

				//Prefab Audio item found
				if (audioItem != null)
				{

                    //Redaing category name for convenience
					AudioCategory category = AudioController.GetCategory(audioItem.CategoryName);

                    //Adding audio item to the required category
					audioItem.AddToCategory();                    

                    // Each sub-item's back-reference is pointed at the parent AudioItem, and that
                    // parent item is then also added to the SFX category besides the category it
                    // was just registered in.
                    for(int d=0;d<audioItem.AudioItem.subItems.Length;d++)
                    {
                        audioItem.AudioItem.subItems[d].item = audioItem.AudioItem;

                        AudioController.AddToCategory(AudioController.GetCategory("SFX"), audioItem.AudioItem.subItems[d].item);
                    }

					//Start the audio
					AudioController.Play(audioItem.AudioItem.Name, Instance.transform.position, Instance.transform);

					//Destroy the bundled audio prefab as its not required anymore.
					Destroy(audioPrefab);
				}
				else
				{
					if (audioPrefab != null)
					{
						Destroy(audioPrefab);
					}
					// Reached when the asset is not a prefab with a BundledAudioItem. Loading the
					// same name as an AudioClip lets a plain clip play once on the global source.
					audioClipInfo = AssetManager.LoadAsset<AudioClip>(bundleName, argAudioName);

					SingletonMonoBehaviour<AudioController>.Instance.PlayOneShotOnGlobalAudio(audioClipInfo, false);
				}
			}
		}
		else
		{
			Debug.LogWarning("GenericAudioPlayer instance is null");
		}
	}

	/// <summary>
	/// Destroys every child of the AudioController, including copies left there by LoadAndPlaySFX.
	/// Unity delays Destroy until the end of the frame, so enumerating the transform while
	/// destroying its children skips none of them.
	/// </summary>
	public static void ClearAudioControllerChildren()
	{
		foreach (Transform child in SingletonMonoBehaviour<AudioController>.Instance.transform)
		{
			GameObject.Destroy(child.gameObject);
		}
	}

	/// <summary>
	/// Stops at the first configured bundle that is loaded and contains the event name, and returns
	/// silently if there is none. A prefab item is registered, played at this component's position
	/// and its instance destroyed; any other asset is reloaded as an AudioClip and played once.
	/// </summary>
	private void PlaySFX_Internal(string argsSFXEventName)
	{
        AudioClip audioClipInfo = null;
        GameObject audioPrefab = null;
        BundledAudioItem audioItem = null;
        for (int i = 0; i < bundlesWithGenericAudio.Length; ++i)
		{
			if (AssetManager.Instance.IsBundleLoaded(bundlesWithGenericAudio[i]) &&
				AssetManager.DoesBundleContainAsset(bundlesWithGenericAudio[i], argsSFXEventName))
			{
				UnityEngine.Object loadedAsset = AssetManager.LoadAsset<UnityEngine.Object>(bundlesWithGenericAudio[i], argsSFXEventName);
				audioPrefab = loadedAsset is GameObject ? Instantiate(loadedAsset) as GameObject : null;

				if (audioPrefab != null)
				{
					audioItem = audioPrefab.GetComponent<BundledAudioItem>();
				}

				//Prefab Audio item found
				if(audioItem != null)
				{
                    //Redaing category name for convenience
					AudioCategory category = AudioController.GetCategory(audioItem.CategoryName);

                    //Adding audio item to the required category
					audioItem.AddToCategory();

                    for (int d = 0; d < audioItem.AudioItem.subItems.Length; d++)
                    {
                        audioItem.AudioItem.subItems[d].item = audioItem.AudioItem;

                        AudioController.AddToCategory(AudioController.GetCategory("SFX"), audioItem.AudioItem.subItems[d].item);
                    }

                    //Start the audio
                    AudioController.Play(audioItem.AudioItem.Name, transform.position, transform);

					//Destroy the bundled audio prefab as its not required anymore.
					Destroy(audioPrefab);
				}
				else
				{
					if (audioPrefab != null)
					{
						Destroy(audioPrefab);
					}
					audioClipInfo = AssetManager.LoadAsset<AudioClip>(bundlesWithGenericAudio[i], argsSFXEventName);

					SingletonMonoBehaviour<AudioController>.Instance.PlayOneShotOnGlobalAudio(audioClipInfo, false);
				}
				
				// Ends the search so a sound found in several bundles plays only once.
				break;
			}
		}
	}
}
