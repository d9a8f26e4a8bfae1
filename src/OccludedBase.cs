/*
 * Base component whose Awake finds the OccludedSystem.Occluded component on the same GameObject,
 * adding one if none is there, and stores it in o for subclasses. A subclass that overrides Awake
 * must call this version, or o stays null.
 */
using UnityEngine;
using OccludedSystem;

//================================================
/// <summary>
/// OccludedBase::
/// </summary>
//================================================
public class OccludedBase : MonoBehaviour
{
	//============================================================================
	// Fields
	//============================================================================
	protected OccludedSystem.Occluded o = null;

	//============================================================================
	// OccludedBase::Awake()
	//============================================================================
	protected virtual void Awake()
	{
		o = GetComponent<OccludedSystem.Occluded>();
		
		if (o == null)
		{
			o = gameObject.AddComponent<OccludedSystem.Occluded>();
		}
	}
}
