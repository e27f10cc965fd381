// Stand-in for the Vintage Story game server's chunk columns and worldgen block accessor, which no
// registry serves: columns live in memory only.
using System.Collections.Generic;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace VintagestoryServer;

public class MapChunk : IMapChunk
{
    public ushort[] WorldGenTerrainHeightMap { get; } = new ushort[GlobalConstants.ChunkSize * GlobalConstants.ChunkSize];
    public ushort[] RainHeightMap { get; } = new ushort[GlobalConstants.ChunkSize * GlobalConstants.ChunkSize];
    public int[] TopRockIdMap { get; } = new int[GlobalConstants.ChunkSize * GlobalConstants.ChunkSize];
}

public class ServerChunk : IServerChunk, IChunkBlocks
{
    /// <summary>
    /// Block ids, index3d = (ly * 32 + lz) * 32 + lx.
    /// </summary>
    public readonly int[] Ids = new int[GlobalConstants.ChunkSize * GlobalConstants.ChunkSize * GlobalConstants.ChunkSize];

    public ServerChunk(IMapChunk mapChunk)
    {
        MapChunk = mapChunk;
    }

    public IMapChunk MapChunk { get; }
    public IChunkBlocks Data => this;
    public bool Modified { get; private set; }

    public int GetBlockIdUnsafe(int index3d)
    {
        return Ids[index3d];
    }

    public void MarkModified()
    {
        Modified = true;
    }
}

public class ChunkColumn : IChunkColumnGenerateRequest
{
    public ChunkColumn(int chunkX, int chunkZ, int chunkCount)
    {
        ChunkX = chunkX;
        ChunkZ = chunkZ;
        Chunks = new ServerChunk[chunkCount];
        for (int i = 0; i < chunkCount; i++)
        {
            Chunks[i] = new ServerChunk(Map);
        }
    }

    public MapChunk Map { get; } = new MapChunk();
    public ServerChunk[] Chunks { get; }
    public int ChunkX { get; }
    public int ChunkZ { get; }

    /// <summary>
    /// Where the server put a vanilla meteoric iron node, or null.
    /// </summary>
    public BlockPos MeteoriteNode { get; set; }

    IServerChunk[] IChunkColumnGenerateRequest.Chunks => Chunks;
}

/// <summary>
/// Reads and writes blocks of the columns in memory by world position; elsewhere it reads air.
/// </summary>
public class WorldGenBlockAccessor : IWorldGenBlockAccessor, IChunkProviderThread
{
    public Dictionary<(int, int), ChunkColumn> Columns { get; } = new Dictionary<(int, int), ChunkColumn>();

    /// <summary>
    /// Decor blocks by position and the face they sit on.
    /// </summary>
    public Dictionary<(int X, int Y, int Z, BlockFacing Face), Block> Decors { get; }
        = new Dictionary<(int X, int Y, int Z, BlockFacing Face), Block>();

    public IWorldGenBlockAccessor GetBlockAccessor(bool updateHeightmap)
    {
        return this;
    }

    public int GetBlockId(BlockPos pos)
    {
        ServerChunk chunk = ChunkAt(pos, out int index3d);
        return chunk != null ? chunk.Ids[index3d] : 0;
    }

    public void SetBlock(int blockId, BlockPos pos)
    {
        ServerChunk chunk = ChunkAt(pos, out int index3d);
        if (chunk != null) chunk.Ids[index3d] = blockId;
    }

    public bool SetDecor(Block block, BlockPos position, BlockFacing onFace)
    {
        Decors[(position.X, position.Y, position.Z, onFace)] = block;
        return true;
    }

    public void BeginColumn()
    {
    }

    public void RunScheduledBlockLightUpdates(int chunkx, int chunkz)
    {
    }

    private ServerChunk ChunkAt(BlockPos pos, out int index3d)
    {
        int size = GlobalConstants.ChunkSize;
        int lx = ((pos.X % size) + size) % size;
        int lz = ((pos.Z % size) + size) % size;
        index3d = ((pos.Y % size) * size + lz) * size + lx;
        if (!Columns.TryGetValue(((pos.X - lx) / size, (pos.Z - lz) / size), out ChunkColumn column)) return null;
        if (pos.Y < 0 || pos.Y >= column.Chunks.Length * size) return null;
        return column.Chunks[pos.Y / size];
    }
}
