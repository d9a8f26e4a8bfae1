/*
 * Two empty subclasses: BuildingMarker extends ObstacleGroupMarker, which extends
 * DestroyableMarker.
 */
using UnityEngine;

namespace CS
{
	public class BuildingMarker : ObstacleGroupMarker
	{
	}

	public class ObstacleGroupMarker : DestroyableMarker
	{
	}
}
