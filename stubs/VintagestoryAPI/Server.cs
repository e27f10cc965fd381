// Stand-in for the game's API (VintagestoryAPI.dll, namespace Vintagestory.API.Server), which no
// registry serves: only the members that the mod, the stand-in server and the example call.
using Vintagestory.API.Common;

namespace Vintagestory.API.Server;

public interface ICoreServerAPI : ICoreAPI
{
    IServerEventAPI Event { get; }
    IWorldManagerAPI WorldManager { get; }
}

public interface IWorldManagerAPI
{
    int Seed { get; }
}

public interface IServerEventAPI
{
    void GetWorldgenBlockAccessor(WorldGenThreadDelegate handler);
    void ChunkColumnGeneration(ChunkColumnGenerationDelegate handler, EnumWorldGenPass pass, string forWorldType);
}

public enum EnumWorldGenPass
{
    Terrain = 1
}

public interface IChunkProviderThread
{
    IWorldGenBlockAccessor GetBlockAccessor(bool updateHeightmap);
}

public interface IChunkColumnGenerateRequest
{
    /// <summary>
    /// The column's chunks, bottom chunk first.
    /// </summary>
    IServerChunk[] Chunks { get; }
    int ChunkX { get; }
    int ChunkZ { get; }
}

public interface IServerChunk : IWorldChunk
{
}

public interface IWorldGenBlockAccessor : IBlockAccessor
{
    void BeginColumn();
    void RunScheduledBlockLightUpdates(int chunkx, int chunkz);
}
