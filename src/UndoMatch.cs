/*
 * Records a matched tile pair, its undo-list transform and timing.
 */
using UnityEngine;

public class UndoMatch
{
	public Tile 		TileA;
	public Tile 		TileB;

	public Transform	TransformUndoListItem;

	public bool 		IsFlying;
	public float		TimeMatched;
}
