/*
 * Fades the alpha of an Image or SpriteRenderer on this object along LightsAnimCurve over
 * AnimationLength seconds. AnimateLight registers UpdateCurve with Updater to run every update,
 * and UpdateCurve removes itself once the time passes the length. Stop hides the light and cancels
 * any run in progress, and Start also sets alpha to zero so the light begins hidden.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Mitosis
{
    public class LightsAnimationScript : MonoBehaviour
    {
        /// <summary>
        /// The curve is sampled at elapsed time divided by this length. With 1 second, a point 0.25
        /// seconds in samples the curve at 0.25.
        /// </summary>
        public float AnimationLength = 1.0f;
        public AnimationCurve LightsAnimCurve;

        Image lightImage = null;
        SpriteRenderer lightSprite = null;
        float currentTime = 0.0f;

        private UpdateableAction updateLightAction = null;

        // Use this for initialization
        void Start () {
            lightImage = GetComponent<Image> ();
            if ( lightImage != null ) {
                lightImage.color = new Color( 1f, 1f, 1f, 0f );
            }

            lightSprite = GetComponent<SpriteRenderer> ();
            if ( lightSprite != null ) {
                lightSprite.color = new Color( 1f, 1f, 1f, 0f );
            }
        }

        public void Stop () {
            lightImage = GetComponent<Image> ();
            if ( lightImage != null ) {
                lightImage.color = new Color( 1f, 1f, 1f, 0f );
            }

            lightSprite = GetComponent<SpriteRenderer> ();
            if (lightSprite != null) {
                lightSprite.color = new Color( 1f, 1f, 1f, 0f );
            }


            if ( updateLightAction != null ) {
                Updater.RemoveAction( updateLightAction );
                updateLightAction = null;
            }
        }


        //These can be called by the Mitosis Animation Integration (Events)
        public void AnimateLight () {
            // Any earlier run is removed first, so each light keeps at most one UpdateCurve
            // registration and a new call restarts from time zero.
            if ( updateLightAction != null ) {
                Updater.RemoveAction( updateLightAction );
                updateLightAction = null;
            }
            updateLightAction = Updater.ExecuteUntilRemoved( UpdateCurve );
            currentTime = 0.0f;


        }

        public void UpdateCurve () {
            currentTime += Time.deltaTime;
            float lightValue = LightsAnimCurve.Evaluate ( currentTime / AnimationLength );

            // An Image takes priority, and the SpriteRenderer is used only when no Image was
            // found.
            if ( lightImage != null ) {
                lightImage.color = new Color( 1f, 1f, 1f, lightValue );
            } else if ( lightSprite != null ) {
                lightSprite.color = new Color( 1f, 1f, 1f, lightValue );
            }

            // Time is added before sampling, so the final sample can fall past 1 before this check
            // ends the run.
            if ( currentTime > AnimationLength ) {
                if ( updateLightAction != null ) {
                    Updater.RemoveAction( updateLightAction );
                    updateLightAction = null;
                }
            } 
        }
    }
}
