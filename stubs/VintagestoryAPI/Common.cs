// Stand-in for the game's API (VintagestoryAPI.dll, namespace Vintagestory.API.Common), which no
// registry serves: only the members that the mod, the stand-in server and the example call.
using System;
using System.Collections.Generic;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace Vintagestory.API.Common;

[Flags]
public enum EnumAppSide
{
    Server = 1,
    Client = 2,
    Universal = 3
}

/// <summary>
/// Base of every mod's systems; the server creates, orders and starts them.
/// </summary>
public abstract class ModSystem
{
    public virtual bool ShouldLoad(EnumAppSide forSide)
    {
        return true;
    }

    public virtual double ExecuteOrder()
    {
        return 0.1;
    }

    public virtual void StartServerSide(ICoreServerAPI api)
    {
    }
}

public interface ICoreAPI
{
    ILogger Logger { get; }
    IWorldAccessor World { get; }
    T LoadModConfig<T>(string filename);
    void StoreModConfig<T>(T jsonSerializeableData, string filename);
}

public interface ILogger
{
    void Notification(string message);
    void Error(string message);
}

public interface IWorldAccessor
{
    /// <summary>
    /// Every block, indexed by block id.
    /// </summary>
    IList<Block> Blocks { get; }

    /// <summary>
    /// The block with that code, or null when unknown.
    /// </summary>
    Block GetBlock(AssetLocation blockCode);
}

public delegate void WorldGenThreadDelegate(IChunkProviderThread chunkProvider);

public delegate void ChunkColumnGenerationDelegate(IChunkColumnGenerateRequest request);

public interface IWorldChunk
{
    IMapChunk MapChunk { get; }
    IChunkBlocks Data { get; }
    void MarkModified();
}

/// <summary>
/// Per-column maps, index = lz * 32 + lx.
/// </summary>
public interface IMapChunk
{
    ushort[] WorldGenTerrainHeightMap { get; }
    ushort[] RainHeightMap { get; }
    int[] TopRockIdMap { get; }
}

public interface IChunkBlocks
{
    /// <summary>
    /// index3d = (ly * 32 + lz) * 32 + lx
    /// </summary>
    int GetBlockIdUnsafe(int index3d);
}

public interface IBlockAccessor
{
    int GetBlockId(BlockPos pos);
    void SetBlock(int blockId, BlockPos pos);
    bool SetDecor(Block block, BlockPos position, BlockFacing onFace);
}

public enum EnumBlockMaterial
{
    Air = 0,
    Soil = 1,
    Stone = 6,
    Liquid = 8,
    Metal = 11,
    Plant = 13,
    Lava = 17
}

public class Block
{
    public AssetLocation Code;
    public EnumBlockMaterial BlockMaterial;

    public int Id { get; set; }
}

/// <summary>
/// A "domain:path" code; the domain is "game" when none is given.
/// </summary>
public class AssetLocation
{
    public AssetLocation(string domainAndPath)
    {
        int colon = domainAndPath.IndexOf(':');
        Domain = colon < 0 ? "game" : domainAndPath.Substring(0, colon);
        Path = domainAndPath.Substring(colon + 1);
    }

    public string Domain { get; }
    public string Path { get; }

    public override bool Equals(object obj)
    {
        return obj is AssetLocation other && other.Domain == Domain && other.Path == Path;
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(Domain, Path);
    }

    public override string ToString()
    {
        return Domain + ":" + Path;
    }
}
