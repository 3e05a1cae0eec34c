/*
 * Holds two tiles and the tween sequence running on each.
 */
using KxTween;

public class TilePairAnimation
{
	public KxTweenSequence		TweenTileA;	
	public KxTweenSequence		TweenTileB;
	
	public Tile					TileA;
	public Tile					TileB;
}
