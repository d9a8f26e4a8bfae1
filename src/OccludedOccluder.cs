/*
 * Calls OccluderOn on the Occluded component each time this component is enabled; by then Awake
 * has already found or added that component.
 */
using UnityEngine;

//================================================
/// <summary>
/// OccludedOccluder::
/// </summary>
//================================================
public class OccludedOccluder : OccludedBase
{
	//============================================================================
	// OccludedOccluder::OnEnable()
	//============================================================================
	protected virtual void OnEnable()
	{
		if ( o != null )
		{
			o.OccluderOn();
		}
	}
}
