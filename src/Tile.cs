/*
 * Represents one board tile. It stores current and original grid coordinates (layer, row, column),
 * derives its local position from the active tileset's dimensions, and maps its state to a sprite
 * tint and an enabled collider. Setup must run before the tile is used, because it places the tile
 * from its coordinates. SetupSprite reads a TileType assigned elsewhere. Shake and hint share one
 * rotation tween builder, and each keeps at most one live sequence, cleared on completion or
 * cleanup.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using KxTween;

public class Tile : NorvitiaMonoBehaviour
{

	public enum TILE_STATE
	{
		NONE,
		LOCKED,
		OPEN,
		MATCHED,
		SELECTED
	}

	public static Color ColorNormal 	= Color.white;
	public static Color ColorSelected 	= new Color(0.0f, 1.0f, 0.0f, 1.0f);


	public tk2dSprite				SpriteTile;
	public BoxCollider				TheBoxCollider;

	/// <summary>
	/// Layer, Row and Column use -1 to mean "not placed". Reset returns them to -1, while the
	/// Original* fields keep the values copied in Setup.
	/// </summary>
	public int 						Layer = -1;
	public int 						Row = -1;
	public int 						Column = -1;

	public int 						OriginalLayer = -1;
	public int 						OriginalRow = -1;
	public int 						OriginalColumn = -1;

	public int 						TileType = -1;
	public int 						OriginalTileType = -1;
	public List<Tile> 				ListTilesLocked = new List<Tile>();
	public List<Tile> 				ListBeingLockedBy = new List<Tile>();

	public TILE_STATE 				State;

	public Vector3 					OriginalPosition = Vector3.zero;
	
	
	public UndoMatch				UndoMatch;
	public TilePairAnimation		MatchAnimation;
	
	public KxTweenSequence			TweenShake;
	public KxTweenSequence			TweenHint;


	/// <summary>
	/// Only OPEN and SELECTED tiles can be matched; LOCKED, MATCHED and NONE tiles cannot.
	/// </summary>
	public bool IsMatchable()
	{
		return (State == TILE_STATE.OPEN || State == TILE_STATE.SELECTED);
	}

	/// <summary>
	/// Clears placement, type and state, but leaves the Original* coordinates and OriginalTileType
	/// untouched.
	/// </summary>
	public void Reset()
	{
		Layer = -1;
		Row = -1;
		Column = -1;
		TileType = -1;	
		OriginalPosition = Vector3.zero;	
		State = TILE_STATE.NONE;
	}
	
	/// <summary>
	/// Keeps coordinates and position, so a shuffle only has to assign a new TileType and state.
	/// </summary>
	public void ResetForShuffle()
	{
		TileType = -1;
		State = TILE_STATE.NONE;
	}
	
	/// <summary>
	/// The Original* copies are taken here, so later changes to Layer, Row or Column can still be
	/// compared with the first placement.
	/// </summary>
	public void Setup(int theLayer, int theRow, int theColumn)
	{
		Layer = theLayer;
		Row = theRow;
		Column = theColumn;
		
		OriginalLayer = Layer;
		OriginalRow = Row;
		OriginalColumn = Column;
		        
        // The position is computed from the coordinates set just above, so they must be assigned
        // first.
        CalculateOriginalPosition();
		trans.localPosition = OriginalPosition;
		trans.localScale = Vector3.one;
	}
	
	public void CalculateOriginalPosition()
	{
        // Example with Column 2, Row 1, Layer 1, TileWidth 10, TileLayerWidth 2, TileHeight 12 and
        // TileLayerHeight 3: x = 20 + 2 = 22, y = -(12 - 3) = -9, z = -0.1 - 0.0001 + 0.0002 =
        // -0.0999. The 0.1 layer term outweighs the 0.0001 row and column terms while they differ
        // by fewer than 1000 steps.
        OriginalPosition = new Vector3(
            Column * SceneMain.Instance.TheTileset.TileWidth + Layer * SceneMain.Instance.TheTileset.TileLayerWidth,
			-(Row * SceneMain.Instance.TheTileset.TileHeight - Layer * SceneMain.Instance.TheTileset.TileLayerHeight),
			(0.0f - Layer * 0.1f - Row * 0.0001f + Column * 0.0001f)		);
	}
	
	public void SetupSprite(bool screenshot = false)
	{
		// A screenshot shows the board's blank tile instead of the tile face.
		if (screenshot == true)
		{
			SpriteTile.SetSprite(SceneMain.Instance.TheBoard.SpriteCollectionDataMain, "emptytile");
		}
		else
		{
			// Expects TileType to be set already; for example, TileType 7 selects sprite
			// "tileset-07".
			SpriteTile.SetSprite(SceneMain.Instance.ScDataTileset, "tileset-" + TileType.ToString("D2"));
		}
		TheBoxCollider.size = SceneMain.Instance.TheTileset.ColliderSize;
		TheBoxCollider.center = SceneMain.Instance.TheTileset.ColliderCenter;
	}
		
	public void SetState(TILE_STATE theState)
	{
		State = theState;
		// Every state enables the collider and differs only in tint. LOCKED is darkened only when
		// the DarkenLockedTiles option is on.
		switch(State)
		{			
		case TILE_STATE.LOCKED:
			if (Globals.options.DarkenLockedTiles == true)
			{
				SpriteTile.color = SceneMain.Instance.TheTileset.ColorDarken;
			}
			else
			{
				SpriteTile.color = Tile.ColorNormal;
			}
			TheBoxCollider.enabled = true;
			break;
		case TILE_STATE.NONE:
		case TILE_STATE.OPEN:
			SpriteTile.color = Tile.ColorNormal;
			TheBoxCollider.enabled = true;
			break;			
		case TILE_STATE.MATCHED:
			SpriteTile.color = Tile.ColorNormal;
			TheBoxCollider.enabled = true;
			break;			
		case TILE_STATE.SELECTED:
			SpriteTile.color = Tile.ColorSelected;
			TheBoxCollider.enabled = true;
			break;			
		}
	}
	
	
	
	public void CleanupTweenShake()
	{
		// Setting the field to null afterwards makes a repeated cleanup call a no-op.
		if (TweenShake != null)
		{
			TweenShake.Complete();
			TweenShake = null;
		}
	}
	
	public void CleanupTweenHint()
	{
		if (TweenHint != null)
		{
			TweenHint.Complete();
			TweenHint = null;
		}
	}
	
	
	public void CreateTweenShake()
	{
		// Clearing first ensures a new shake never runs alongside an old one on the same
		// transform.
		CleanupTweenShake();
		
		this.TweenShake = CreateShake(TweenShakeCompleted);
	}
	
	public void CreateTweenHint()
	{
		CleanupTweenHint();

		this.TweenHint = CreateShake(TweenHintCompleted);
	}
	
	public KxTweenSequence CreateSelectedZoom(Action onComplete = null)
	{
		// Scales the sprite object rather than the tile transform, down to 0.95 and back over 0.2
		// seconds. The caller receives and owns the running sequence.
		KxTweenSequence retKts = new KxTweenSequence(SpriteTile.gameObject, onComplete);
		retKts.Add(0.1f, KxTweenItem.KXTWEENITEM_TYPE.SCALE,							new Vector3(	0.95f,		0.95f,		0.95f		),	Color.white,			0.0f, Quintic.EaseOut,		null);
		retKts.Add(0.1f, KxTweenItem.KXTWEENITEM_TYPE.SCALE,							new Vector3(	1.0f,		1.0f,		1.0f		),	Color.white,			0.0f, Quintic.EaseIn,		null);		
		retKts.Play();
		return retKts;		
	}
	
	public KxTweenSequence CreateShake(Action onComplete)
	{
		// Eight 0.05-second steps (0.4 seconds total) rotate about z through 15, 0, -15 and 360
		// degrees, twice.
		KxTweenSequence retKts = new KxTweenSequence(trans.gameObject, onComplete);
		retKts.Add(0.05f, KxTweenItem.KXTWEENITEM_TYPE.ROTATION,		new Vector3(	0.0f,		0.0f,		15.0f		),	Color.white,			0.0f, Linear.EaseNone,		null);
		retKts.Add(0.05f, KxTweenItem.KXTWEENITEM_TYPE.ROTATION,		new Vector3(	0.0f,		0.0f,		0.0f		),	Color.white,			0.0f, Linear.EaseNone,		null);		
		retKts.Add(0.05f, KxTweenItem.KXTWEENITEM_TYPE.ROTATION,		new Vector3(	0.0f,		0.0f,		-15.0f		),	Color.white,			0.0f, Linear.EaseNone,		null);		
		retKts.Add(0.05f, KxTweenItem.KXTWEENITEM_TYPE.ROTATION,		new Vector3(	0.0f,		0.0f,		360.0f		),	Color.white,			0.0f, Linear.EaseNone,		null);		
		retKts.Add(0.05f, KxTweenItem.KXTWEENITEM_TYPE.ROTATION,		new Vector3(	0.0f,		0.0f,		15.0f		),	Color.white,			0.0f, Linear.EaseNone,		null);
		retKts.Add(0.05f, KxTweenItem.KXTWEENITEM_TYPE.ROTATION,		new Vector3(	0.0f,		0.0f,		0.0f		),	Color.white,			0.0f, Linear.EaseNone,		null);		
		retKts.Add(0.05f, KxTweenItem.KXTWEENITEM_TYPE.ROTATION,		new Vector3(	0.0f,		0.0f,		-15.0f		),	Color.white,			0.0f, Linear.EaseNone,		null);		
		retKts.Add(0.05f, KxTweenItem.KXTWEENITEM_TYPE.ROTATION,		new Vector3(	0.0f,		0.0f,		360.0f		),	Color.white,			0.0f, Linear.EaseNone,		null);		
		retKts.Play();
		return retKts;
	}
	
	public void TweenShakeCompleted()
	{
		TweenShake = null;
		// Both completion handlers zero the rotation so that the tile ends upright.
		trans.eulerAngles = Vector3.zero;
	}
	
	public void TweenHintCompleted()
	{
		TweenHint = null;
		trans.eulerAngles = Vector3.zero;
	}
}
