/*
 * Moves one named object toward the position of a named target over a given number of seconds,
 * driven by a text command. AnimateToLocation parses a string of the form "<object> to <target> in
 * <seconds>" and looks both names up in the serialized objects and targets arrays. It then starts
 * the PlayMovingAnimation coroutine, which moves the object once per end of frame along animCurve.
 * Progress is counted in frames at an assumed 60 per second, not in elapsed time.
 */
using UnityEngine;
using System.Collections;

namespace Mitosis
{

    public class AnimateObjectToLocationTool : MonoBehaviour
    {
        [SerializeField] public AnimationCurve animCurve;
        [SerializeField] public GameObject[] objects;
        [SerializeField] public GameObject[] targets;

        public void AnimateToLocation (string animationInfo) {
            GameObject animatedObject = null;
            GameObject targetObject = null;
            float secondsToMove = 0.0f;
  
            // The text needs " to " before " in ". Each offset skips three characters and lands on
            // the separator's trailing space, which Trim removes. For "Box to Goal in 2", the
            // object is "Box", the target is "Goal" and the time is 2 seconds.
            int toIndex = animationInfo.IndexOf (" to ");
            int toOffset = toIndex +3;
            int inIndex = animationInfo.IndexOf (" in ");
            int inOffset = inIndex +3;

            string objectString = animationInfo.Substring (0, toIndex);
            string fixedObjectString = objectString.Trim ();
            string targetString = animationInfo.Substring (toOffset, inIndex - toOffset);
            string fixedTargetString = targetString.Trim ();
            string speedString = animationInfo.Substring (inOffset);
            string fixedspeedString = speedString.Trim ();
            // float.Parse throws if the text after " in " is not a number.
            secondsToMove = float.Parse (fixedspeedString);

            bool objectFound = false;
            bool targetFound = false;
            // The loops do not break, so if several entries share a name, the last match wins.
            foreach (GameObject go in objects) {
                
                if (fixedObjectString.Equals (go.name)) {
                    objectFound = true;
                    animatedObject = go;
                }
            }
            foreach (GameObject target in targets) {
                
                if (fixedTargetString.Equals (target.name)) {
                    targetFound = true;
                    targetObject = target;
                }
            }
            // A missing match only logs a warning, and execution continues to start the coroutine.
            if (!objectFound || !targetFound) {
                Debug.LogWarning ("A match could not be found. Make sure the names typed in the anim event perfectly match on of the game objects in the Editor lists");

            }
            StartCoroutine (PlayMovingAnimation (animatedObject, targetObject, secondsToMove));
        }

        public IEnumerator PlayMovingAnimation (GameObject animatedObject, GameObject targetObject, float secondsToMove) {
            // Zero seconds snaps straight to the target, and a negative value moves nothing.
            if(secondsToMove == 0.0f) {
                animatedObject.transform.position = targetObject.transform.position;
            } else if (secondsToMove > 0) {
                float elapsedFrame = 0;
                // The duration becomes a frame count at a fixed 60 per second. With 2 seconds that
                // gives 120 frames, and the loop runs for frames 0 through 120 inclusive, so the
                // last step samples the curve at 1.
                float framesToMove = secondsToMove * 60f;
                Vector3 startPosition = animatedObject.transform.position;
    
                float journeyDistance = Vector3.Distance ( startPosition, targetObject.transform.position );
                float fracDist = journeyDistance / framesToMove;

                

                while (elapsedFrame <= framesToMove) {
   
                    // This reduces to elapsedFrame / framesToMove, running 0 to 1; with 120
                    // frames, frame 60 gives 0.5. A zero distance uses the frame ratio directly.
                    float moveDistance = journeyDistance > 0f ? ( fracDist * elapsedFrame ) / journeyDistance : elapsedFrame / framesToMove;

			float animaEval = animCurve.Evaluate (moveDistance);
                    // The target's position is read again each frame, so a moving target is
                    // followed, while the start position stays fixed.
                    animatedObject.transform.position = Vector3.Lerp (startPosition, targetObject.transform.position, animaEval);
                    elapsedFrame++;
                    yield return new WaitForEndOfFrame();
                }
            }
        }
    }
}
