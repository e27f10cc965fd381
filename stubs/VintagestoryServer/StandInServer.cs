// Stand-in for the Vintage Story game server, which no registry serves: it starts mod systems as the
// game does and generates plain chunk columns in memory, calling the mods' worldgen handlers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace VintagestoryServer;

public class StandInServer : ICoreServerAPI, IServerEventAPI, IWorldManagerAPI
{
    private readonly string dataPath;
    private readonly List<WorldGenThreadDelegate> worldgenThreadHandlers = new List<WorldGenThreadDelegate>();
    private bool worldgenThreadStarted;

    /// <summary>
    /// A server over a data folder (mod configs go to its ModConfig folder).
    /// </summary>
    public StandInServer(string dataPath, int seed, BlockRegistry world)
    {
        this.dataPath = dataPath;
        Seed = seed;
        World = world;
        BlockAccessor = new WorldGenBlockAccessor();
        Random rng = new Random(seed);
        double phaseX = rng.NextDouble() * GameMath.TWOPI;
        double phaseZ = rng.NextDouble() * GameMath.TWOPI;
        HeightAt = (x, z) => SeaLevel + 4 + (int)Math.Round(7 * Math.Sin(x / 40.0 + phaseX) + 5 * Math.Sin(z / 30.0 + phaseZ));
    }

    public ServerLogger Logger { get; } = new ServerLogger();
    public IWorldAccessor World { get; }
    public IServerEventAPI Event => this;
    public IWorldManagerAPI WorldManager => this;
    public int Seed { get; }
    public WorldGenBlockAccessor BlockAccessor { get; }

    public List<(ChunkColumnGenerationDelegate Handler, EnumWorldGenPass Pass, string WorldType)> ColumnHandlers { get; }
        = new List<(ChunkColumnGenerationDelegate, EnumWorldGenPass, string)>();

    /// <summary>
    /// Height of the world in blocks, a multiple of 32.
    /// </summary>
    public int MapSizeY { get; set; } = 256;
    public int SeaLevel { get; set; } = 110;

    /// <summary>
    /// y of the top solid block at a world x, z.
    /// </summary>
    public Func<int, int, int> HeightAt { get; set; }

    ILogger ICoreAPI.Logger => Logger;

    public T LoadModConfig<T>(string filename)
    {
        string path = Path.Combine(dataPath, "ModConfig", filename);
        return File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path)) : default(T);
    }

    public void StoreModConfig<T>(T jsonSerializeableData, string filename)
    {
        string folder = Path.Combine(dataPath, "ModConfig");
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, filename), JsonConvert.SerializeObject(jsonSerializeableData, Formatting.Indented));
    }

    public void GetWorldgenBlockAccessor(WorldGenThreadDelegate handler)
    {
        worldgenThreadHandlers.Add(handler);
    }

    public void ChunkColumnGeneration(ChunkColumnGenerationDelegate handler, EnumWorldGenPass pass, string forWorldType)
    {
        ColumnHandlers.Add((handler, pass, forWorldType));
    }

    /// <summary>
    /// Starts the systems that load on the server, in their execute order.
    /// </summary>
    public void StartMods(params ModSystem[] systems)
    {
        foreach (ModSystem system in systems.Where(s => s.ShouldLoad(EnumAppSide.Server)).OrderBy(s => s.ExecuteOrder()))
        {
            system.StartServerSide(this);
        }
    }

    /// <summary>
    /// Fills a new column with granite under a few blocks of soil and water up to the sea level, in some
    /// columns a vanilla meteoric iron node, then runs the mods' Terrain-pass handlers of "standard" worlds.
    /// </summary>
    public ChunkColumn GenerateColumn(int chunkX, int chunkZ)
    {
        int size = GlobalConstants.ChunkSize;
        int graniteId = IdOf("game:rock-granite");
        int soilId = IdOf("game:soil-medium-none");
        int grassId = IdOf("game:soil-medium-normal");
        int waterId = IdOf("game:water-still-7");
        int ironId = IdOf("game:meteorite-iron");

        ChunkColumn column = new ChunkColumn(chunkX, chunkZ, MapSizeY / size);
        BlockAccessor.Columns[(chunkX, chunkZ)] = column;
        MapChunk map = column.Map;
        BlockPos pos = new BlockPos(0);
        for (int lz = 0; lz < size; lz++)
        {
            for (int lx = 0; lx < size; lx++)
            {
                int height = HeightAt(chunkX * size + lx, chunkZ * size + lz);
                int colIdx = lz * size + lx;
                map.WorldGenTerrainHeightMap[colIdx] = (ushort)height;
                map.RainHeightMap[colIdx] = (ushort)Math.Max(height, SeaLevel - 1);
                map.TopRockIdMap[colIdx] = graniteId;

                for (int y = 0; y <= Math.Max(height, SeaLevel - 1); y++)
                {
                    int id = y > height ? waterId : y == height ? grassId : y > height - 4 ? soilId : graniteId;
                    BlockAccessor.SetBlock(id, pos.Set(chunkX * size + lx, y, chunkZ * size + lz));
                }
            }
        }

        Random nodeRng = new Random(Seed ^ (chunkX * 73856093) ^ (chunkZ * 19349663));
        if (ironId > 0 && nodeRng.Next(3) == 0)
        {
            int lx = nodeRng.Next(size);
            int lz = nodeRng.Next(size);
            int y = map.WorldGenTerrainHeightMap[lz * size + lx] - nodeRng.Next(4, 9);
            column.MeteoriteNode = new BlockPos(chunkX * size + lx, y, chunkZ * size + lz, 0);
            BlockAccessor.SetBlock(ironId, column.MeteoriteNode);
        }

        if (!worldgenThreadStarted)
        {
            worldgenThreadStarted = true;
            foreach (WorldGenThreadDelegate handler in worldgenThreadHandlers)
            {
                handler(BlockAccessor);
            }
        }

        foreach ((ChunkColumnGenerationDelegate handler, EnumWorldGenPass pass, string worldType) in ColumnHandlers)
        {
            if (pass == EnumWorldGenPass.Terrain && worldType == "standard")
            {
                handler(column);
            }
        }

        return column;
    }

    private int IdOf(string code)
    {
        Block block = World.GetBlock(new AssetLocation(code));
        return block != null ? block.Id : 0;
    }
}
