using System;
using System.Collections.Generic;
using System.Linq;
using CMImpact;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using VintagestoryServer;

namespace Example;

/// <summary>
/// The host's part: starts the mod through the stand-in server, generates an area of chunk columns
/// and shows what the mod did to them. Arguments: [seed] [data folder] [area size in chunks].
/// </summary>
public static class Program
{
    /// <summary>
    /// The game blocks that the mod resolves, registered in this order after air, with a top-view character each.
    /// </summary>
    public static readonly (string Code, EnumBlockMaterial Material, char Glyph)[] GameBlocks =
    {
        ("game:rock-granite", EnumBlockMaterial.Stone, '#'),
        ("game:soil-medium-none", EnumBlockMaterial.Soil, ','),
        ("game:soil-medium-normal", EnumBlockMaterial.Soil, '.'),
        ("game:water-still-7", EnumBlockMaterial.Liquid, '~'),
        ("game:meteorite-iron", EnumBlockMaterial.Metal, 'M'),
        ("game:rock-suevite", EnumBlockMaterial.Stone, 'S'),
        ("game:crackedrock-suevite", EnumBlockMaterial.Stone, 's'),
        ("game:loosestones-suevite-free", EnumBlockMaterial.Stone, 'o'),
        ("game:loosestones-meteorite-iron-free", EnumBlockMaterial.Metal, 'm'),
        ("game:mosslayer-patchy", EnumBlockMaterial.Plant, '*'), // placed as decor, counted below the top view
    };

    public static StandInServer StartServer(int seed, string dataPath)
    {
        // The registry gets codes and materials in GameBlocks order after air, so a block's id is
        // its index plus one; the top view depends on that.
        StandInServer server = new StandInServer(dataPath, seed, new BlockRegistry(GameBlocks.Select(b => (b.Code, b.Material))));
        // This must run before any GenerateColumn call, because starting the mod is what registers
        // the worldgen handlers that GenerateColumn invokes.
        server.StartMods(new MeteoricCraterOverhaulModSystem());
        return server;
    }

    /// <summary>
    /// The positions of a column's blocks whose code has that path, bottom layer first.
    /// </summary>
    public static List<BlockPos> Find(StandInServer server, ChunkColumn column, string path)
    {
        List<BlockPos> found = new List<BlockPos>();
        for (int ci = 0; ci < column.Chunks.Length; ci++)
        {
            for (int i = 0; i < column.Chunks[ci].Ids.Length; i++)
            {
                // Only the path part of the code is compared, without the domain before the colon.
                if (server.World.Blocks[column.Chunks[ci].Ids[i]].Code.Path != path) continue;
                // Decodes index3d = (ly * 32 + lz) * 32 + lx within chunk ci, which starts at y =
                // ci * 32. For example, i = 1057 in chunk 3 gives lx = 1, lz = 1, and y = 96 + 1 =
                // 97.
                found.Add(new BlockPos(column.ChunkX * 32 + i % 32, ci * 32 + i / 1024, column.ChunkZ * 32 + i / 32 % 32, 0));
            }
        }
        return found;
    }

    public static void Main(string[] args)
    {
        // Defaults are seed 1211, data folder "data" and a 4-by-4 area; int.Parse throws on a
        // non-numeric argument.
        int seed = args.Length > 0 ? int.Parse(args[0]) : 1211;
        string dataPath = args.Length > 1 ? args[1] : "data";
        int area = args.Length > 2 ? int.Parse(args[2]) : 4;

        StandInServer server = StartServer(seed, dataPath);
        WorldGenBlockAccessor blocks = server.BlockAccessor;
        Console.WriteLine("Legend: " + string.Join("  ", GameBlocks.Select(b => b.Glyph + " " + b.Code)));

        for (int chunkX = 0; chunkX < area; chunkX++)
        {
            for (int chunkZ = 0; chunkZ < area; chunkZ++)
            {
                ChunkColumn column = server.GenerateColumn(chunkX, chunkZ);
                // Only some columns get a node; printing the block now at that spot shows whether
                // the mod replaced it.
                if (column.MeteoriteNode != null)
                {
                    Console.WriteLine($"Column ({chunkX},{chunkZ}): vanilla meteoric iron node at " +
                        $"({column.MeteoriteNode.X},{column.MeteoriteNode.Y},{column.MeteoriteNode.Z}) is now " +
                        server.World.Blocks[blocks.GetBlockId(column.MeteoriteNode)].Code);
                }
                // Only columns with a chunk that was marked modified get the detailed report.
                if (!column.Chunks.Any(c => c.Modified)) continue;

                Console.WriteLine($"Column ({chunkX},{chunkZ}) changed by the mod, top view (x east, z south):");
                BlockPos pos = new BlockPos(0);
                for (int lz = 0; lz < 32; lz++)
                {
                    char[] row = new char[32];
                    for (int lx = 0; lx < 32; lx++)
                    {
                        // Scans from the top of the world down to the first non-air block in this
                        // x, z column.
                        pos.Set(chunkX * 32 + lx, server.MapSizeY - 1, chunkZ * 32 + lz);
                        while (pos.Y > 0 && blocks.GetBlockId(pos) == 0) pos.Y--;
                        // Air is id 0, so id n maps to GameBlocks[n - 1]; for example, granite has
                        // id 1 and gives '#'.
                        row[lx] = GameBlocks[blocks.GetBlockId(pos) - 1].Glyph;
                    }
                    Console.WriteLine("  " + new string(row));
                }

                // Shifting a world x or z right by 5 gives its 32-block chunk coordinate, so x =
                // 70 counts toward chunk 2.
                Console.WriteLine($"  moss decor on {blocks.Decors.Keys.Count(d => d.X >> 5 == chunkX && d.Z >> 5 == chunkZ)} block faces");
                Console.WriteLine("  game:meteorite-iron at" +
                    string.Concat(Find(server, column, "meteorite-iron").Select(p => $" ({p.X},{p.Y},{p.Z})")));
            }
        }
    }
}
