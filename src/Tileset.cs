/*
 * Serializable per-tileset settings: the tile and per-layer offset sizes that place tiles,
 * collider size and center, undo-list sizing, match offset, sprite collection and locked-tile
 * tint.
 */
using System;
using UnityEngine;

[Serializable]
public class Tileset
{
	public string						ID;
	
	public float 						TileWidth;
	public float 						TileHeight;
	public float 						TileLayerWidth;
	public float 						TileLayerHeight;
	
	public int 							NumTiles;

	/// <summary>
	/// Scale of a matched tile in the undo list.
	/// </summary>
	public float 						UndoScale;	
	public float 						MatchOffset;
		
	public Vector3 						ColliderSize;
	public Vector3						ColliderCenter;
	
	public float 						UndoListHeight;
	
	public tk2dSpriteCollectionData 	SpriteCollectionData;

	public Color 						ColorDarken;
}
