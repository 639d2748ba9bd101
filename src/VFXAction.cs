using UnityEngine;
using Mitosis;
using Mitosis.DecoratorMetaGame;

/// <summary>
/// Spawns a prefab at a camera anchor, destroys it after TimeToLive, and when blocking waits that
/// long before completing.
/// </summary>
public class VFXAction : BaseAction
{
    private GameObject _spawnedObject;

    public VFXAction(DecoratorMetaSceneSequenceVFXActionModel data)
    {
        _data = data;
    }

    public override void Internal_PlayAction()
    {
        DecoratorMetaSceneSequenceVFXActionModel vfxData = _data as DecoratorMetaSceneSequenceVFXActionModel;

        GetToggle().SetValue(false);
        
        GameObject prefabObject = DecoratorMetaPlayer.Instance.View.Factory.RequestAsset(vfxData.TargetObjectKey);
        if (prefabObject != null)
        {
            GameObject anchorTargetObject = DecoratorMetaPlayer.Instance.View.Factory.RequestCameraAnchorGoInstance(vfxData.TargetAnchor);
            GameObject spawnedObject = Object.Instantiate(prefabObject, anchorTargetObject.transform.position, Quaternion.identity);
            // The spawned object is a child of the anchor and follows it.
            spawnedObject.transform.SetParent(anchorTargetObject.transform); // Parent to VFX anchor. Not ideal as soon as this modal loses all focus it will hault the animation.....

			_spawnedObject = spawnedObject;
            _spawnedObject.SetActive(true); // Force on in case the prefab was incorreclty found. Should only affect stuff that isnt bound to source yet....

            Updater.ExecuteDelayed(OnCleanupSpawnedObject, vfxData.TimeToLive);
        }
        else
        {
            UnityEngine.Debug.LogError(string.Format("[Action System] {0} action could not find object prefab to spawn [Prefab Key]: {1}", vfxData.Key, vfxData.TargetObjectKey));
        }

        // Completion still happens when the prefab is missing, so a sequence is never stuck on a
        // bad key.
        if (!_data.isBlocking)
        {
            OnActionComplete();// Not blocking mark as complete continue
        }
        else
        {
            Updater.ExecuteDelayed(OnActionComplete, vfxData.TimeToLive);
        }
    }

    public override void OnActionComplete()
    {
        base.OnActionComplete();
    }
    public void OnCleanupSpawnedObject()
    {
        if (_spawnedObject != null)
        {
            Object.Destroy(_spawnedObject);
            _spawnedObject = null;
        }
    }
}
