/*
 * A MonoBehaviour whose Start and Update methods are both empty.
 */
using UnityEngine;
using CS;

public class UnitVisualEffect : MonoBehaviour {

	void Start () {
	
	}
	
	void Update () {
	
	}
}
