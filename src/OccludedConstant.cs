/*
 * Sends color, cyan by default, to the Occluded component through ConstantOnImmediate whenever
 * this component is enabled and whenever its values change in the Editor. The null checks matter
 * mostly for OnValidate, which the Editor can call without Awake having run to set o.
 */
using UnityEngine;

//================================================
/// <summary>
/// OccludedConstant::
/// </summary>
//================================================
public class OccludedConstant : OccludedBase
{
	//============================================================================
	// Fields
	//============================================================================
	public Color color = Color.cyan;
	
	//============================================================================
	// OccludedConstant::OnEnable()
	//============================================================================
	protected virtual void OnEnable()
	{
		if ( o != null )
		{
			o.ConstantOnImmediate(color);
		}
	}
	
	//============================================================================
	// OccludedConstant::OnValidate()
	//============================================================================
	protected virtual void OnValidate()
	{
		if ( o != null )
		{
			o.ConstantOnImmediate(color);
		}
	}
}
