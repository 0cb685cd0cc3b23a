/*
 * Holds a list of TerrainSettings.MapCreate entries as component data and has no behaviour of its
 * own.
 */
using System.Collections.Generic;
using UnityEngine;

public class MapListing : MonoBehaviour
{
	public List<TerrainSettings.MapCreate> Maps;
}
