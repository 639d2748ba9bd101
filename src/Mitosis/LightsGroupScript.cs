/*
 * Plays the LightsAnimationScript lights found under this object with repeating Updater actions.
 * Either it lights them one after another every DelayToNextLight seconds, or all together every
 * AllFlashCycleTime seconds. StopLights hides every light and removes whichever repeating action
 * was started.
 */
using UnityEngine;

namespace Mitosis
{
    
    public class LightsGroupScript : MonoBehaviour
    {
        public float DelayToNextLight;
        public float AllFlashCycleTime = 1.0f;
        public bool AllFlashAtOnce;

        private LightsAnimationScript[] lights;
        private int currentLight = 0;

        UpdateableAction _updateAllLightsAction = null;
        UpdateableAction _updateFlashAllLightsAction = null;

        public void StartLights () {
            // Lights are gathered each time StartLights runs, so children added later join only on
            // the next call.
            lights = GetComponentsInChildren<LightsAnimationScript> ();

            if (AllFlashAtOnce == false) {
                _updateAllLightsAction = Updater.ExecuteCyclicUntilRemoved (NextLight, DelayToNextLight);
            }

            if (AllFlashAtOnce == true) {
                _updateFlashAllLightsAction = Updater.ExecuteCyclicUntilRemoved (AnimateAllLights, AllFlashCycleTime);
            }

        }

        public void StopLights () {
            if (lights != null) {
                foreach (LightsAnimationScript light in lights) {
                    light.Stop ();
                }
            }

            if (_updateAllLightsAction != null) {
                Updater.RemoveAction (_updateAllLightsAction);
            }

            if (_updateFlashAllLightsAction != null) {
                Updater.RemoveAction (_updateFlashAllLightsAction);
            }
        }

        /// <summary>
        /// currentLight wraps to 0 after the last light, so with three lights the order is 0, 1, 2,
        /// 0.
        /// </summary>
        public void NextLight () {
            lights[currentLight].AnimateLight();
            currentLight ++;
            if (currentLight >= lights.Length)
                currentLight =0;
        }

        public void AnimateAllLights () {
            foreach (LightsAnimationScript lightScript in lights) {
                lightScript.AnimateLight ();
            }
        }
    }
}
