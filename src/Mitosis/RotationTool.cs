/*
 * Turns this object each frame so that it covers rotationDegrees over secondsToRotate. When
 * randomRange is set, it uses a random duration picked once in Start instead. With looping off, it
 * turns only while Time.time is within secondsToRotate, and that time is measured from the start
 * of the game, not from when this component began.
 */
using UnityEngine;

namespace Mitosis
{
    public class RotationTool : MonoBehaviour
    {
        public Vector3 rotationDegrees;
        public float secondsToRotate;

        public bool randomRange;
        [HideInInspector] public float minSeconds;
        [HideInInspector] public float maxSeconds;

        float randomSecondsToRotate;
        [SerializeField]
        private bool looping = true;
        
        // Use this for initialization
        public void Start()
        {
            // The random duration is drawn once, so the rate stays fixed for the object's life,
            // and it is used only when randomRange is set.
            randomSecondsToRotate = Random.Range(minSeconds, maxSeconds);
        }

        // Update is called once per frame
        public void Update()
        {
            if (!randomRange)
            {
                if (looping)
                {
                    // Scaling by deltaTime over the duration gives a steady rate. For example, 360
                    // degrees on y over 4 seconds turns 90 degrees per second.
                    transform.Rotate(rotationDegrees * Time.deltaTime / secondsToRotate);
                }
                else if (!looping)
                {
                    if (Time.time <= secondsToRotate)
                    {
                        transform.Rotate(rotationDegrees * Time.deltaTime / secondsToRotate);
                    }
                }
            }
            if (randomRange)
            {
                if (looping)
                {
                    transform.Rotate(rotationDegrees * Time.deltaTime / randomSecondsToRotate);
                }
                else if (!looping)
                {
                    if (Time.time <= secondsToRotate)
                    {
                        transform.Rotate(rotationDegrees * Time.deltaTime / randomSecondsToRotate);
                    }
                }
            }

        }

    }
}
