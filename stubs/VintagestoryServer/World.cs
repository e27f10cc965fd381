// Stand-in for the Vintage Story game server's logger and block registry, which no registry serves.
using System;
using System.Collections.Generic;
using Vintagestory.API.Common;

namespace VintagestoryServer;

/// <summary>
/// Prints each line to the console with its level and keeps the lines.
/// </summary>
public class ServerLogger : ILogger
{
    public List<string> Lines { get; } = new List<string>();

    public void Notification(string message)
    {
        Log("Notification", message);
    }

    public void Error(string message)
    {
        Log("Error", message);
    }

    private void Log(string level, string message)
    {
        string line = $"[{level}] {message}";
        Lines.Add(line);
        Console.WriteLine(line);
    }
}

/// <summary>
/// The blocks of a world: air is id 0, the given blocks follow in their order.
/// </summary>
public class BlockRegistry : IWorldAccessor
{
    private readonly Dictionary<AssetLocation, Block> byCode = new Dictionary<AssetLocation, Block>();

    public BlockRegistry(IEnumerable<(string Code, EnumBlockMaterial Material)> blocks)
    {
        Register("game:air", EnumBlockMaterial.Air);
        foreach ((string code, EnumBlockMaterial material) in blocks)
        {
            Register(code, material);
        }
    }

    public IList<Block> Blocks { get; } = new List<Block>();

    public Block GetBlock(AssetLocation blockCode)
    {
        return byCode.TryGetValue(blockCode, out Block block) ? block : null;
    }

    private void Register(string code, EnumBlockMaterial material)
    {
        Block block = new Block { Code = new AssetLocation(code), BlockMaterial = material, Id = Blocks.Count };
        Blocks.Add(block);
        byCode[block.Code] = block;
    }
}
