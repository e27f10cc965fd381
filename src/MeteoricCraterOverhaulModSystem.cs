/*
 * Hooks a crater generator into server-side terrain generation. On server start it loads the mod
 * config from cmimpact.json (defaults when absent), normalizes it, writes it back, has the
 * generator resolve its block ids, and registers two worldgen callbacks. The block-accessor
 * callback stores the worldgen accessor, which the column callback later passes to the generator
 * along with the request and config. An exception from one column is logged and dropped.
 */
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Server;
using CMImpact.Config;
using CMImpact.Worldgen;

namespace CMImpact
{
    /// <summary>
    /// Mod entry point. Registers an additive crater worldgen pass layered
    /// on top of vanilla meteoric iron so every biome occasionally gets a
    /// post-impact basin (suevite + crater + iron core).
    /// </summary>
    public class MeteoricCraterOverhaulModSystem : ModSystem
    {
        private ICoreServerAPI sapi;
        private IWorldGenBlockAccessor worldgenBlockAccessor;
        private MeteoricCraterConfig config;

        public override bool ShouldLoad(EnumAppSide forSide)
        {
            // Only the server generates terrain, so the client never loads this system.
            return forSide == EnumAppSide.Server;
        }

        public override double ExecuteOrder()
        {
            // Mod systems start in ascending order of this value, so the number fixes where this
            // one starts among the others.
            return 0.41;
        }

        public override void StartServerSide(ICoreServerAPI api)
        {
            sapi = api;
            config = api.LoadModConfig<MeteoricCraterConfig>("cmimpact.json")
                ?? new MeteoricCraterConfig();
            // Normalize runs before storing, so the written file holds the corrected values;
            // storing also creates the file on a first run.
            config.Normalize();
            api.StoreModConfig(config, "cmimpact.json");

            // Block ids are resolved once here; the generator returns at once until this has run
            // and found its required blocks.
            CraterGeneratorPass.Initialize(api);

            api.Event.GetWorldgenBlockAccessor(OnWorldgenBlockAccessor);
            // The column callback runs only in the Terrain pass and only for the "standard" world
            // type.
            api.Event.ChunkColumnGeneration(
                OnChunkColumnGeneration,
                EnumWorldGenPass.Terrain,
                "standard");

            api.Logger.Notification(
                "[cmimpact] Impact worldgen registered; vanilla meteoric nodes are scrubbed in-code " +
                "during generation.");
        }

        private void OnWorldgenBlockAccessor(IChunkProviderThread chunkProvider)
        {
            worldgenBlockAccessor = chunkProvider.GetBlockAccessor(false);
        }

        private void OnChunkColumnGeneration(IChunkColumnGenerateRequest request)
        {
            // Columns generated before the accessor callback has fired, or while the config
            // disables the mod, are left untouched.
            if (worldgenBlockAccessor == null || config == null || !config.Enabled) return;

            try
            {
                CraterGeneratorPass.GenerateColumn(
                    sapi,
                    worldgenBlockAccessor,
                    request,
                    config);
            }
            catch (Exception ex)
            {
                // Swallow and log so a failure costs one chunk its crater
                // instead of breaking the later worldgen passes.
                sapi.Logger.Error(
                    $"[cmimpact] Crater pass failed in chunk " +
                    $"({request.ChunkX},{request.ChunkZ}); " +
                    $"swallowing to keep downstream worldgen passes alive. " +
                    $"{ex.GetType().Name}: {ex.Message}");
                sapi.Logger.Error(ex.StackTrace ?? "(no stack trace)");
            }
        }
    }
}
