// Stand-in for the game's API (VintagestoryAPI.dll, namespace Vintagestory.API.MathTools), which no
// registry serves: only the members that the mod, the stand-in server and the example call.
using System;

namespace Vintagestory.API.MathTools;

public class BlockPos
{
    public int X;
    public int Y;
    public int Z;

    /// <summary>
    /// The dim argument is ignored here, whereas the game's BlockPos stores it as the position's
    /// dimension.
    /// </summary>
    public BlockPos(int dim)
    {
    }

    public BlockPos(int x, int y, int z, int dim)
    {
        X = x;
        Y = y;
        Z = z;
    }

    public BlockPos Set(int x, int y, int z)
    {
        X = x;
        Y = y;
        Z = z;
        return this;
    }

    public BlockPos AddCopy(int dx, int dy, int dz)
    {
        return new BlockPos(X + dx, Y + dy, Z + dz, 0);
    }
}

public class BlockFacing
{
    public static readonly BlockFacing NORTH = new BlockFacing(0, 0, -1);
    public static readonly BlockFacing EAST = new BlockFacing(1, 0, 0);
    public static readonly BlockFacing SOUTH = new BlockFacing(0, 0, 1);
    public static readonly BlockFacing WEST = new BlockFacing(-1, 0, 0);
    public static readonly BlockFacing UP = new BlockFacing(0, 1, 0);

    private BlockFacing(int x, int y, int z)
    {
        Normali = new Vec3i(x, y, z);
    }

    public Vec3i Normali { get; }
}

public class Vec3i
{
    public int X;
    public int Y;
    public int Z;

    public Vec3i(int x, int y, int z)
    {
        X = x;
        Y = y;
        Z = z;
    }
}

public static class GameMath
{
    public const float TWOPI = (float)(Math.PI * 2);

    public static int Clamp(int val, int min, int max)
    {
        return val < min ? min : (val > max ? max : val);
    }
}
