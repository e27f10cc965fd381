// Stand-in for the game's API (VintagestoryAPI.dll, namespace Vintagestory.API.Config), which no
// registry serves: only the members that the mod calls.
namespace Vintagestory.API.Config;

public class GlobalConstants
{
    public const int ChunkSize = 32;
}
