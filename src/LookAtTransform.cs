/*
 * Names a separate object whose transform CharacterLookAt aims the eyes at, in place of this
 * object.
 */
using UnityEngine;

public class LookAtTransform : MonoBehaviour
{
    public GameObject PointToLookAt;

    public Transform GetLookAtTransform()
    {
        return PointToLookAt.transform;
    }
}
