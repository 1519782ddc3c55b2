/*
 * Keeps a registry of enabled tiles. The lists change on each add or remove, and the arrays are
 * rebuilt from them each time, so readers iterate the array copy.
 */
using System.Collections.Generic;
using UnityEngine;

public class TilesObjectsManager : MonoBehaviour
{
	public GameObject[] allTilesObjects;
	public TileScript[] allTilesScripts;

	public List<GameObject> _listAllTilesObjects = new List<GameObject>();
	public List<TileScript> _listAllTilesScripts = new List<TileScript>();
	
	/// <summary>
	/// Set in Awake, and tiles read it in OnEnable.
	/// </summary>
	public static TilesObjectsManager instance;
	
	public void Awake()
	{
		instance = this;
	}

	public void AddTile(TileScript tile)
	{
		_listAllTilesObjects.Add(tile.gameObject);
		_listAllTilesScripts.Add(tile);

		allTilesObjects = _listAllTilesObjects.ToArray();
		allTilesScripts = _listAllTilesScripts.ToArray();
	}

	public void RemoveTile(TileScript tile)
	{
		_listAllTilesObjects.Remove(tile.gameObject);
		_listAllTilesScripts.Remove(tile);

		allTilesObjects = _listAllTilesObjects.ToArray();
		allTilesScripts = _listAllTilesScripts.ToArray();
	}
}
