using UnityEngine;

/// <summary>
/// Water heights are cached on a 1000×1000 grid of 10-unit cells centred on the world origin,
/// covering x and z from about −5000 to +4990. A cell is sampled once and never refreshed, so water
/// moved later is not seen.
/// </summary>
public static class MapUtility {

	private const int WaterGridSize = 1000;
	private const int WaterGridHalfSize = WaterGridSize / 2;
	private const float WaterGridWidth = 10f;
	private const float WaterGridInvWidth = 1 / WaterGridWidth;
	private const float RaycastDistance = 2000f;
	private const float NoWaterHeight = -10000f;
	
	static MapUtility()
	{
		waterLevelFlag = new bool[WaterGridSize, WaterGridSize];
		waterLevels = new float[WaterGridSize, WaterGridSize];
	}

	/// <summary> Get the height of the water, or NoWaterHeight (-10000f) if there is no water at that point. </summary>
	public static float GetWaterLevel(Transform transform)
	{
		return GetWaterLevel(transform.position);
	}

	/// <summary> Get the height of the water, or NoWaterHeight (-10000f) if there is no water at that point. </summary>
	public static float GetWaterLevel(Vector3 position)
	{

		try
		{
			// Quantise position to grid:
			int index_x = Mathf.RoundToInt(position.x * WaterGridInvWidth);
			int index_z = Mathf.RoundToInt(position.z * WaterGridInvWidth);

			index_x += WaterGridHalfSize;
			index_z += WaterGridHalfSize;

			// Check bounds:
			if (index_x >= 0 && index_x < WaterGridSize && index_z >= 0 && index_z < WaterGridSize)
			{
				// Check cache:
				if (waterLevelFlag[index_x, index_z])
				{
					return waterLevels[index_x, index_z];
				}

				// Not cached, calculate value by raycast:
				int waterLayerMask = 1 << LayerMask.NameToLayer("Water");

				RaycastHit hit;
				// The ray starts at height WaterGridSize (1000) and reaches 2000 down, so only
				// water surfaces between y = 1000 and y = −1000 are found.
				Vector3 rayStart = new Vector3((index_x - WaterGridHalfSize) * WaterGridWidth, WaterGridSize, (index_z - WaterGridHalfSize) * WaterGridWidth);

				float waterLevel;
				if (Physics.Raycast(rayStart, Vector3.down, out hit, RaycastDistance, waterLayerMask))
				{
					waterLevel = hit.point.y;
				}
				else
				{
					waterLevel = NoWaterHeight;
				}

				// Store in cache:
				waterLevelFlag[index_x, index_z] = true;
				waterLevels[index_x, index_z] = waterLevel;

				return waterLevel;
			}
			else
			{
				// Outside the grid nothing is cached, a warning is logged on every call, and 0 is
				// returned.
				Debug.LogWarning(string.Format("Sampled water level outside of bounds: [{0},{1}] ({2})", index_x, index_z, position));
				return 0f;
			}
		}
		finally
		{
		}
	}

	/// <summary> Check if object holding a potentially buoyant rigidbody should be held by water. </summary>
	public static bool IsUnderWater(Transform transform, float radius)
	{
		return IsUnderWater(transform.position, radius);
	}

	/// <summary> Check if object holding a potentially buoyant rigidbody should be held by water. </summary>
	public static bool IsUnderWater(Vector3 position, float radius)
	{
		float waterLevel = GetWaterLevel(position);

		// Under water when the bottom of the sphere is below the surface. For example, y = 2 with
		// radius 0.5 against water at 2 gives 1.5 < 2, which is true. Outside the grid the level
		// is 0, so any point with y below radius counts.
		return (position.y - radius) < waterLevel;
	}

	/// <summary> Check if object holding a potentially buoyant rigidbody should be held by water. </summary>
	public static bool IsUnderWater(Transform transform, float radius, out float waterLevel)
	{
		return IsUnderWater(transform.position, radius, out waterLevel);
	}

	/// <summary> Check and return the height of the water, if there is no water at that point then returns NoWaterHeight (-10000f). </summary>
	public static bool IsUnderWater(Vector3 position, float radius, out float waterLevel)
	{
		waterLevel = GetWaterLevel(position);

		return (position.y - radius) < waterLevel;
	}

	private static bool[,] waterLevelFlag;  // should the be cached, or not
	private static float[,] waterLevels;

}
