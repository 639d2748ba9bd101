/*
 * Offers a Pause method with an empty body; calling it changes nothing.
 */
using UnityEngine;

public class PauseComponent : MonoBehaviour {
	public void Pause () {
	    
	}
}
