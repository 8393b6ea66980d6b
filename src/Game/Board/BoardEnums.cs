namespace Game.Board
{
	/// <summary>
	/// Clockwise from North, in the order of TerrainTile's neighbour slots; half of the count added
	/// gives the opposite direction.
	/// </summary>
	public enum Cardinals
	{
		North,
		NorthEast,
		East,
		SouthEast,
		South,
		SouthWest,
		West,
		NorthWest
	}

	/// <summary>
	/// Index into TerrainArea's TilePosFromDir offsets, in the same order.
	/// </summary>
	public enum eBoardDir
	{
		None,
		North,
		South,
		West,
		East,
		NorthEast,
		NorthWest,
		SouthEast,
		SouthWest
	}

	/// <summary>
	/// Sprite indices in the road atlas used by the grid layer; NoRoad is the cell Roads draws for a
	/// tile without road.
	/// </summary>
	public enum EGridTiles
	{
		NoRoad = 48
	}
}
