/// <summary>
/// Handler that can set a map chunk's visibility through a ref bool.
/// </summary>
public delegate void IsMapChunkVisibleHandler(string chunkId, ref bool isVisible);
