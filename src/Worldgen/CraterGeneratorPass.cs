/*
 * Adds at most one impact site per chunk column during terrain generation. Initialize resolves
 * block ids into static fields shared by every later call. GenerateColumn seeds a Random from the
 * world seed and the column coordinates, rolls the impact chance, picks a centre and replaces
 * vanilla meteoric iron in the column. It then either buries an iron core (ancient) or runs
 * CarveCrater, SealAndScrubWater, PlaceSueviteBoulders and PlaceMeteoricCore in that order. Every
 * roll comes from that one seeded Random, so reordering or adding draws changes the craters an
 * existing world seed produces.
 */
using System;
using System.Collections.Generic;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using CMImpact.Config;

namespace CMImpact.Worldgen
{
    public static class CraterGeneratorPass
    {
        /// <summary>
        /// Block ids set once by Initialize. Ids at or below zero count as missing in the checks
        /// below; only the air id just has to be non-negative.
        /// </summary>
        private static int s_meteoriteIronId;
        private static int s_looseMeteoriteId;
        private static int s_looseSueviteId;
        private static int s_sueviteRockId;
        private static int s_crackedSueviteId;
        private static int s_mossOverlayId;
        /// <summary>
        /// Kept as a Block because SetDecor takes a Block rather than an id; null when no moss
        /// variant resolved.
        /// </summary>
        private static Block s_mossOverlayBlock;
        private static int s_dirtId;
        private static int s_grassDirtId;
        private static int s_airId;
        /// <summary>
        /// Held for IsLiquid, which looks blocks up in the world's block list.
        /// </summary>
        private static ICoreServerAPI s_api;
        /// <summary>
        /// False until Initialize finds its required blocks; GenerateColumn returns at once while
        /// it is false.
        /// </summary>
        private static bool s_initialized;

        public static void Initialize(ICoreServerAPI api)
        {
            s_api = api;
            s_meteoriteIronId = ResolveBlockId(api, "game:meteorite-iron");
            // Codes are tried in order and the first one that resolves wins.
            s_looseMeteoriteId = ResolveFirstBlockId(
                api,
                "game:loosestones-meteorite-iron-free",
                "game:loosestones-meteoriciron-free");
            s_looseSueviteId = ResolveFirstBlockId(
                api,
                "game:loosestones-suevite-free");
            s_sueviteRockId = ResolveBlockId(api, "game:rock-suevite");
            s_crackedSueviteId = ResolveBlockId(api, "game:crackedrock-suevite");
            s_mossOverlayId = ResolveFirstBlockId(
                api,
                "game:mosslayertinted-patchy",
                "game:mosslayertinted-full",
                "game:mosslayer-patchy",
                "game:mosslayer-full");
            // World.Blocks is indexed by block id, so the resolved id selects the moss block
            // directly.
            s_mossOverlayBlock = s_mossOverlayId > 0 ? api.World.Blocks[s_mossOverlayId] : null;
            s_dirtId = ResolveFirstBlockId(api, "game:soil-medium-none", "game:soil-low-none");
            s_grassDirtId = ResolveFirstBlockId(api, "game:soil-medium-normal", "game:soil-low-normal");
            s_airId = ResolveBlockId(api, "game:air");

            // Only the iron core and air are required, and the air check accepts id 0; the other
            // blocks are optional.
            s_initialized = s_meteoriteIronId > 0 && s_airId >= 0;

            if (!s_initialized)
            {
                api.Logger.Error("[cmimpact] Required block IDs could not be resolved; crater pass disabled.");
                return;
            }

            if (s_looseMeteoriteId <= 0)
            {
                api.Logger.Notification(
                    "[cmimpact] Loose meteoritic debris block not found; using occasional full meteoritic blocks as debris.");
            }
        }

        /// <summary>
        /// Rolls for an impact in the given chunk column and, when the site is
        /// suitable, generates a crater (or a buried core for ancient impacts).
        /// Once the impact roll passes, vanilla meteoric iron in the column is
        /// replaced as well.
        /// </summary>
        public static void GenerateColumn(
            ICoreServerAPI api,
            IWorldGenBlockAccessor blockAccessor,
            IChunkColumnGenerateRequest request,
            MeteoricCraterConfig cfg)
        {
            if (!s_initialized) return;

            IServerChunk[] chunks = request.Chunks;
            // The first chunk's map chunk carries the column-wide height and rock maps used below.
            if (chunks == null || chunks.Length == 0 || chunks[0]?.MapChunk == null) return;

            int chunkSize = GlobalConstants.ChunkSize;
            int columnChunkX = request.ChunkX;
            int columnChunkZ = request.ChunkZ;
            // Chunk index times chunk size is each chunk's base Y (as ScrubVanillaMeteoricNodes
            // uses it), so count times size is the world height.
            int worldHeight = chunks.Length * chunkSize;

            ushort[] terrain    = chunks[0].MapChunk.WorldGenTerrainHeightMap;
            ushort[] rain       = chunks[0].MapChunk.RainHeightMap;
            int[]    topRock    = chunks[0].MapChunk.TopRockIdMap;
            if (terrain == null || rain == null || topRock == null) return;

            // The same world seed and column always give the same sequence, so generating a column
            // again reproduces its crater.
            Random rng = new Random(CreateChunkSeed(api.WorldManager.Seed, columnChunkX, columnChunkZ));

            // Impact roll: the column continues only when NextDouble is at or below the chance.
            // With a chance of 0.02, roughly one column in fifty goes on.
            if (rng.NextDouble() > cfg.ImpactChancePerChunkColumn) return;

            int maxRadius = Math.Max(cfg.MinCraterRadius, cfg.MaxCraterRadius);
            int localMin  = cfg.EdgeBuffer;
            // Example with a chunk size of 32 and EdgeBuffer 4: centres fall between local 4 and
            // 27.
            int localMax  = chunkSize - cfg.EdgeBuffer - 1;
            if (localMin > localMax)
            {
                // Buffer too large for the chunk; fall back to a radius-based
                // envelope instead.
                localMin = maxRadius + 2;
                // Example with a chunk size of 32: maxRadius 10 gives 12..19. A maxRadius of 14
                // gives 16..15, an empty range, so the column is skipped.
                localMax = chunkSize - maxRadius - 3;
                if (localMin > localMax) return;
            }

            // Next excludes its upper bound, hence the + 1 that makes localMax reachable.
            int centerLx = rng.Next(localMin, localMax + 1);
            int centerLz = rng.Next(localMin, localMax + 1);
            // The height and rock maps are indexed lz * chunkSize + lx.
            int centerIdx = centerLz * chunkSize + centerLx;

            int terrainY = terrain[centerIdx];
            int rainY    = rain[centerIdx];
            // Water depth is how far the rain height map sits above the terrain height map; equal
            // heights give 0.
            int waterDepth = Math.Max(0, rainY - terrainY);

            // Strip vanilla meteoritic blocks before the water and slope
            // checks, so they are replaced even where no crater is carved.
            ScrubVanillaMeteoricNodes(blockAccessor, request, topRock, chunkSize, worldHeight);

            if (waterDepth > cfg.MaxWaterDepthForImpact) return;
            // The 5x5 columns around the centre may differ in height by no more than
            // MaxLocalSlope.
            if (!IsLocalTerrainStable(terrain, centerLx, centerLz, chunkSize, cfg.MaxLocalSlope)) return;

            CraterAge age = PickAge(rng, cfg);
            int radius    = rng.Next(cfg.MinCraterRadius, cfg.MaxCraterRadius + 1);

            int worldCenterX = columnChunkX * chunkSize + centerLx;
            int worldCenterZ = columnChunkZ * chunkSize + centerLz;
            int centerTopRockId = topRock[centerIdx];

            // BeginColumn comes before this column's writes, and RunScheduledBlockLightUpdates
            // comes after them.
            blockAccessor.BeginColumn();

            if (age == CraterAge.Ancient)
            {
                // Ancient mode: just plant a buried meteoritic block. Nothing
                // on the surface tells the player there's anything here.
                int buryDepth = rng.Next(cfg.AncientBuryDepthMin, cfg.AncientBuryDepthMax + 1);
                // Clamping keeps the core and its plus-shaped neighbours inside the world's
                // height. Example: terrainY 5 with buryDepth 8 gives -3, which clamps to 2.
                int coreY = GameMath.Clamp(terrainY - buryDepth, 2, worldHeight - 4);
                PlaceMeteoricCore(blockAccessor, worldCenterX, coreY, worldCenterZ, worldHeight);
            }
            else
            {
                // Example: radius 8, DepthFactor 0.5 and OldCraterDepthFactor 0.75 give round(3.0)
                // = 3. The depth is never below 2.
                int craterDepth = Math.Max(2, (int)Math.Round(radius * cfg.DepthFactor * cfg.OldCraterDepthFactor));

                int floorY = GameMath.Clamp(terrainY - craterDepth, 2, worldHeight - 4);

                CarveCrater(
                    blockAccessor, request, cfg, rng,
                    worldCenterX, worldCenterZ,
                    centerLx, centerLz, terrainY, floorY,
                    radius, centerTopRockId, worldHeight);

                // Matches the outer radius CarveCrater computes: bowl, rim and a two-block margin.
                int outerRadius = radius + cfg.RimWidth + 2;
                SealAndScrubWater(
                    blockAccessor, request, cfg,
                    worldCenterX, worldCenterZ,
                    centerLx, centerLz, terrainY, floorY,
                    radius, outerRadius, worldHeight);

                PlaceSueviteBoulders(
                    blockAccessor, cfg, rng,
                    worldCenterX, worldCenterZ,
                    centerLx, centerLz, radius, outerRadius,
                    terrain, chunkSize, worldHeight);

                // The core sits one above the centre floor, so its lower arm replaces the floor
                // block itself. Placing it after carving and sealing means those steps cannot
                // overwrite it.
                PlaceMeteoricCore(blockAccessor, worldCenterX, floorY + 1, worldCenterZ, worldHeight);
            }

            blockAccessor.RunScheduledBlockLightUpdates(columnChunkX, columnChunkZ);

            for (int i = 0; i < chunks.Length; i++)
            {
                chunks[i]?.MarkModified();
            }

            if (cfg.DebugLogging)
            {
                api.Logger.Notification(
                    $"[cmimpact] Generated {age} crater at ({worldCenterX},{terrainY},{worldCenterZ}) " +
                    $"radius={radius} chunk=({columnChunkX},{columnChunkZ}).");
            }
        }

        /// <summary>
        /// Only two outcomes. A draw below AncientCraterChance gives ancient and anything else
        /// gives old, so a chance of 0 never gives ancient and 1 always does.
        /// </summary>
        private static CraterAge PickAge(Random rng, MeteoricCraterConfig cfg)
        {
            double r = rng.NextDouble();
            if (r < cfg.AncientCraterChance) return CraterAge.Ancient;
            return CraterAge.Old;
        }

        /// <summary>
        /// Visits every block of every non-null chunk in the column and swaps each meteorite-iron
        /// block for plain suevite. Without suevite it uses the column's top rock, or air when that
        /// is unset. The world's bottom layer and top layer are skipped.
        /// </summary>
        private static void ScrubVanillaMeteoricNodes(
            IWorldGenBlockAccessor blockAccessor,
            IChunkColumnGenerateRequest request,
            int[] topRock,
            int chunkSize,
            int worldHeight)
        {
            if (s_meteoriteIronId <= 0) return;

            IServerChunk[] chunks = request.Chunks;
            BlockPos pos = new BlockPos(0);
            int baseWorldX = request.ChunkX * chunkSize;
            int baseWorldZ = request.ChunkZ * chunkSize;

            for (int ci = 0; ci < chunks.Length; ci++)
            {
                IServerChunk chunk = chunks[ci];
                if (chunk == null) continue;

                int baseY = ci * chunkSize;

                for (int ly = 0; ly < chunkSize; ly++)
                {
                    int worldY = baseY + ly;
                    if (worldY < 1 || worldY >= worldHeight - 1) continue;

                    for (int lz = 0; lz < chunkSize; lz++)
                    {
                        for (int lx = 0; lx < chunkSize; lx++)
                        {
                            // Chunk data is laid out Y first, then Z, then X, which matches this
                            // index.
                            int idx = (ly * chunkSize + lz) * chunkSize + lx;
                            if (chunk.Data.GetBlockIdUnsafe(idx) != s_meteoriteIronId) continue;

                            int colIdx = lz * chunkSize + lx;
                            int surfaceId = s_sueviteRockId > 0 ? s_sueviteRockId : topRock[colIdx];
                            if (surfaceId <= 0) surfaceId = s_airId;

                            pos.Set(baseWorldX + lx, worldY, baseWorldZ + lz);
                            blockAccessor.SetBlock(surfaceId, pos);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reshapes every column of this chunk that lies within outerRadius of the centre; columns
        /// outside the chunk are skipped. Columns inside radius become a parabolic bowl, the next
        /// RimWidth ring becomes a raised rim, and the last two-block ring is left unchanged here.
        /// Depths are measured from each column's own terrain height, so the bowl follows uneven
        /// ground.
        /// </summary>
        private static void CarveCrater(
            IWorldGenBlockAccessor blockAccessor,
            IChunkColumnGenerateRequest request,
            MeteoricCraterConfig cfg,
            Random rng,
            int worldCenterX, int worldCenterZ,
            int centerLx, int centerLz,
            int centerTerrainY, int centerFloorY,
            int radius, int centerTopRockId,
            int worldHeight)
        {
            int chunkSize = GlobalConstants.ChunkSize;
            ushort[] terrain = request.Chunks[0].MapChunk.WorldGenTerrainHeightMap;
            int[] topRock    = request.Chunks[0].MapChunk.TopRockIdMap;

            // Depth at the centre, at least 1 so the bowl always dips.
            int bowlDepth = Math.Max(1, centerTerrainY - centerFloorY);
            int outerRadius = radius + cfg.RimWidth + 2;

            BlockPos pos = new BlockPos(0);

            for (int dz = -outerRadius; dz <= outerRadius; dz++)
            {
                int lz = centerLz + dz;
                if (lz < 0 || lz >= chunkSize) continue;

                for (int dx = -outerRadius; dx <= outerRadius; dx++)
                {
                    int lx = centerLx + dx;
                    if (lx < 0 || lx >= chunkSize) continue;

                    double dist = Math.Sqrt(dx * dx + dz * dz);
                    if (dist > outerRadius) continue;

                    int colIdx = lz * chunkSize + lx;
                    int colTerrainY = terrain[colIdx];
                    int colSurfaceId = topRock[colIdx];
                    // Columns with no recorded top rock borrow the centre's.
                    if (colSurfaceId <= 0) colSurfaceId = centerTopRockId;

                    int worldX = worldCenterX + dx;
                    int worldZ = worldCenterZ + dz;

                    // Per-column base material roll. The bowl floor mixes
                    // suevite with host rock; the rim is suevite whenever
                    // that block is available.
                    int floorMat = SelectDevastationBlockId(
                        rng, colSurfaceId, cfg.SueviteFloorChance);
                    int rimMat   = (s_sueviteRockId > 0)
                        ? s_sueviteRockId
                        : SelectDevastationBlockId(rng, colSurfaceId, cfg.SueviteRimChance);

                    floorMat = MaybeUseCrackedSuevite(floorMat, rng, cfg.CrackedSueviteChance);
                    rimMat   = MaybeUseCrackedSuevite(rimMat,   rng, cfg.CrackedSueviteChance);

                    if (dist <= radius)
                    {
                        // Bowl: floor lowers smoothly to zero at the rim.
                        double t = dist / radius;
                        // Example: bowlDepth 4 at t = 0.5 gives round(0.75 * 4) = 3. At t = 1 it
                        // would be 0, which is raised to 1.
                        int localBowlDepth = Math.Max(1, (int)Math.Round((1.0 - t * t) * bowlDepth));

                        int newSurfaceY = GameMath.Clamp(colTerrainY - localBowlDepth, 2, worldHeight - 4);

                        // Clearing starts two above the original surface, so blocks resting just
                        // above it are removed as well.
                        for (int y = Math.Min(colTerrainY + 2, worldHeight - 2); y > newSurfaceY; y--)
                        {
                            pos.Set(worldX, y, worldZ);
                            blockAccessor.SetBlock(s_airId, pos);
                        }

                        pos.Set(worldX, newSurfaceY, worldZ);
                        blockAccessor.SetBlock(floorMat, pos);
                        TryPlaceWeatheringOverlay(blockAccessor, cfg, rng, worldX, newSurfaceY, worldZ, worldHeight);

                        // Old craters may be partially soil infilled.
                        int fillCol = (int)Math.Round(localBowlDepth * cfg.OldCraterRefillRatio);
                        if (fillCol > 0 && s_dirtId > 0)
                        {
                            // The fill always stops at least one block under the original surface.
                            int fillTopY = Math.Min(colTerrainY - 1, newSurfaceY + fillCol);
                            for (int y = newSurfaceY + 1; y < fillTopY; y++)
                            {
                                pos.Set(worldX, y, worldZ);
                                blockAccessor.SetBlock(s_dirtId, pos);
                            }
                            // Cap the fill with a grassier soil so old craters
                            // pick up some greenery instead of looking stripped.
                            int fillCap = (s_grassDirtId > 0) ? s_grassDirtId : s_dirtId;
                            pos.Set(worldX, fillTopY, worldZ);
                            blockAccessor.SetBlock(fillCap, pos);
                            TryPlaceWeatheringOverlay(blockAccessor, cfg, rng, worldX, fillTopY, worldZ, worldHeight);
                        }

                        // Near-rim cells: thin shell of rim material up to the
                        // original surface.
                        if (t > 0.7)
                        {
                            // For t > 0.7, the blocks from colTerrainY - 2 up to the surface
                            // become rim material, overwriting any fill there; the new floor block
                            // itself is never covered.
                            int shellFloor = Math.Max(newSurfaceY + 1, colTerrainY - 2);
                            for (int y = shellFloor; y <= colTerrainY; y++)
                            {
                                pos.Set(worldX, y, worldZ);
                                blockAccessor.SetBlock(rimMat, pos);
                                TryPlaceWeatheringOverlay(blockAccessor, cfg, rng, worldX, y, worldZ, worldHeight);
                            }
                        }
                    }
                    else if (dist <= radius + cfg.RimWidth)
                    {
                        // Rim annulus: tapers outwards from the crater edge,
                        // capped at centerTerrainY + (RimHeight - 1).
                        double outside = (dist - radius) / Math.Max(1.0, cfg.RimWidth);

                        double centerScale = 1.0 - outside;
                        int availableRimAbove = Math.Max(0, cfg.RimHeight - 1);
                        double expectedAdditions = centerScale * availableRimAbove;
                        int baseAdditions = (int)Math.Floor(expectedAdditions);
                        double remainder = expectedAdditions - baseAdditions;
                        // A fractional height is settled by a random roll. Example: RimHeight 3
                        // (two blocks above ground) at outside 0.25 gives 1.5, so 1 block plus a
                        // 50% chance of a second.
                        int additions = baseAdditions + (rng.NextDouble() < remainder ? 1 : 0);

                        int additionsHeightCap = (centerTerrainY + availableRimAbove);
                        // The rim top never exceeds the centre's surface plus RimHeight - 1 and
                        // never drops below this column's surface; additions is then recomputed
                        // from the clamped top.
                        int rimTopY = Math.Min(colTerrainY + additions, additionsHeightCap);
                        if (rimTopY < colTerrainY) rimTopY = colTerrainY;
                        additions = rimTopY - colTerrainY;

                        // The loop starts at colTerrainY, so the surface block becomes rim
                        // material even with zero additions.
                        for (int y = colTerrainY; y <= Math.Min(worldHeight - 2, colTerrainY + additions); y++)
                        {
                            pos.Set(worldX, y, worldZ);
                            blockAccessor.SetBlock(rimMat, pos);
                            TryPlaceWeatheringOverlay(blockAccessor, cfg, rng, worldX, y, worldZ, worldHeight);
                        }

                        // Inner rim wall.
                        if (dist >= (radius - 1.1))
                        {
                            // Also replaces the block under the surface, giving the rim a
                            // two-block-deep base; Max keeps that base at Y 2 or above.
                            int wallBottom = Math.Max(2, colTerrainY - 1);
                            for (int y = wallBottom; y <= colTerrainY; y++)
                            {
                                pos.Set(worldX, y, worldZ);
                                blockAccessor.SetBlock(rimMat, pos);
                                TryPlaceWeatheringOverlay(blockAccessor, cfg, rng, worldX, y, worldZ, worldHeight);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Seals any liquid between bowl and rim with suevite (air if suevite is
        /// unavailable), then walks the bowl columns top-down and clears any
        /// liquid left there to air.
        /// </summary>
        private static void SealAndScrubWater(
            IWorldGenBlockAccessor blockAccessor,
            IChunkColumnGenerateRequest request,
            MeteoricCraterConfig cfg,
            int worldCenterX, int worldCenterZ,
            int centerLx, int centerLz,
            int centerTerrainY, int centerFloorY,
            int radius, int outerRadius,
            int worldHeight)
        {
            int chunkSize = GlobalConstants.ChunkSize;
            ushort[] terrain = request.Chunks[0].MapChunk.WorldGenTerrainHeightMap;

            int sealId = (s_sueviteRockId > 0) ? s_sueviteRockId : s_airId;

            // Vertical range for both passes: from one below the centre floor up to RimHeight + 2
            // above the centre surface, clamped to the world.
            int scrubCeilingY = Math.Min(worldHeight - 2,
                centerTerrainY + cfg.RimHeight + 2);
            int scrubFloorY = Math.Max(2, centerFloorY - 1);

            BlockPos pos = new BlockPos(0);

            // Pass A: everything within the rim but outside the bowl. Liquid
            // between the scrub floor and ceiling becomes the seal block.
            int sealRadius = radius + cfg.RimWidth + 1;
            for (int dz = -sealRadius; dz <= sealRadius; dz++)
            {
                int lz = centerLz + dz;
                if (lz < 0 || lz >= chunkSize) continue;

                for (int dx = -sealRadius; dx <= sealRadius; dx++)
                {
                    int lx = centerLx + dx;
                    if (lx < 0 || lx >= chunkSize) continue;

                    double dist = Math.Sqrt(dx * dx + dz * dz);
                    // Bowl columns are left for pass B, which clears liquid instead of sealing it.
                    if (dist > sealRadius || dist <= radius) continue;

                    int worldX = worldCenterX + dx;
                    int worldZ = worldCenterZ + dz;

                    for (int y = scrubFloorY; y <= scrubCeilingY; y++)
                    {
                        pos.Set(worldX, y, worldZ);
                        int id = blockAccessor.GetBlockId(pos);
                        if (!IsLiquid(id)) continue;
                        blockAccessor.SetBlock(sealId, pos);
                    }
                }
            }

            // Pass B: bowl columns (dist <= radius). Walk top-down from just
            // above the column's surface (or the centre's, where that is higher)
            // and clear remaining liquid to air.
            for (int dz = -radius; dz <= radius; dz++)
            {
                int lz = centerLz + dz;
                if (lz < 0 || lz >= chunkSize) continue;

                for (int dx = -radius; dx <= radius; dx++)
                {
                    int lx = centerLx + dx;
                    if (lx < 0 || lx >= chunkSize) continue;

                    if (dx * dx + dz * dz > radius * radius) continue;

                    int worldX = worldCenterX + dx;
                    int worldZ = worldCenterZ + dz;
                    int colTerrainY = terrain[lz * chunkSize + lx];

                    // The scan starts above the higher of this column's surface and the centre's,
                    // so liquid over raised columns is reached too.
                    int scanCeilingY = Math.Min(worldHeight - 2,
                        Math.Max(colTerrainY, centerTerrainY) + cfg.RimHeight + 2);
                    for (int y = scanCeilingY; y >= scrubFloorY; y--)
                    {
                        pos.Set(worldX, y, worldZ);
                        int id = blockAccessor.GetBlockId(pos);
                        if (!IsLiquid(id)) continue;
                        blockAccessor.SetBlock(s_airId, pos);
                    }
                }
            }
        }

        /// <summary>
        /// Looks the id up in the world's block list. Zero or negative ids, ids past the end of the
        /// list and empty entries all count as not liquid; liquid and lava materials both match.
        /// </summary>
        private static bool IsLiquid(int blockId)
        {
            if (blockId <= 0 || s_api == null) return false;

            IList<Block> blocks = s_api.World.Blocks;
            if (blockId >= blocks.Count) return false;

            Block b = blocks[blockId];
            if (b == null) return false;

            EnumBlockMaterial material = b.BlockMaterial;
            return material == EnumBlockMaterial.Liquid
                || material == EnumBlockMaterial.Lava;
        }

        /// <summary>
        /// Scatters a random number of small suevite domes, at random angles, in the ring just
        /// outside the bowl. Each boulder's centre must lie at least one column inside the chunk,
        /// and its cells outside the chunk are dropped. One block id is chosen per boulder, so a
        /// whole boulder is either plain or cracked suevite.
        /// </summary>
        private static void PlaceSueviteBoulders(
            IWorldGenBlockAccessor blockAccessor,
            MeteoricCraterConfig cfg,
            Random rng,
            int worldCenterX, int worldCenterZ,
            int centerLx, int centerLz,
            int craterRadius, int outerRadius,
            ushort[] terrain,
            int chunkSize,
            int worldHeight)
        {
            if (cfg.SueviteBoulderMaxCount <= 0 || s_sueviteRockId <= 0) return;

            int boulderCount = rng.Next(cfg.SueviteBoulderMinCount, cfg.SueviteBoulderMaxCount + 1);
            BlockPos pos = new BlockPos(0);

            for (int i = 0; i < boulderCount; i++)
            {
                double angle = rng.NextDouble() * GameMath.TWOPI;
                // Next excludes its upper bound. Example: radius 8 and outerRadius 13 give
                // distances 9 to 12; Max keeps the range non-empty when outerRadius is small.
                int distance = rng.Next(craterRadius + 1, Math.Max(craterRadius + 2, outerRadius));
                int dx = (int)Math.Round(Math.Cos(angle) * distance);
                int dz = (int)Math.Round(Math.Sin(angle) * distance);

                int lx = centerLx + dx;
                int lz = centerLz + dz;
                if (lx < 1 || lx >= chunkSize - 1 || lz < 1 || lz >= chunkSize - 1) continue;

                int colTerrainY = terrain[lz * chunkSize + lx];
                if (colTerrainY < 2 || colTerrainY >= worldHeight - 3) continue;

                // Radius and height are each 1 or 2.
                int boulderRadius = rng.Next(1, 3);
                int boulderHeight = rng.Next(1, 3);
                int boulderBlockId = MaybeUseCrackedSuevite(s_sueviteRockId, rng, cfg.CrackedSueviteChance);

                for (int dzz = -boulderRadius; dzz <= boulderRadius; dzz++)
                {
                    for (int dxx = -boulderRadius; dxx <= boulderRadius; dxx++)
                    {
                        if (dxx * dxx + dzz * dzz > boulderRadius * boulderRadius) continue;

                        int blx = lx + dxx;
                        int blz = lz + dzz;
                        if (blx < 0 || blx >= chunkSize || blz < 0 || blz >= chunkSize) continue;
                        int cellTerrainY = terrain[blz * chunkSize + blx];

                        for (int dy = 1; dy <= boulderHeight; dy++)
                        {
                            // Blocks stack from one above each cell's own terrain height map
                            // value, so the boulder follows the ground beneath it.
                            int y = cellTerrainY + dy;
                            if (y >= worldHeight - 1) break;

                            // Local coordinates are turned back into world coordinates through the
                            // centre's offset.
                            pos.Set(
                                worldCenterX + (blx - centerLx),
                                y,
                                worldCenterZ + (blz - centerLz));
                            blockAccessor.SetBlock(boulderBlockId, pos);
                            TryPlaceWeatheringOverlay(blockAccessor, cfg, rng, pos.X, y, pos.Z, worldHeight);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes a seven-block plus shape of meteorite iron: the centre plus one block on each
        /// side along X, Y and Z. Cells below Y 2 or in the world's top layer are skipped.
        /// </summary>
        private static void PlaceMeteoricCore(
            IWorldGenBlockAccessor blockAccessor,
            int worldCenterX, int worldCenterY, int worldCenterZ,
            int worldHeight)
        {
            BlockPos pos = new BlockPos(0);
            Vec3i[] cells = new Vec3i[]
            {
                new Vec3i(0, 0, 0),
                new Vec3i(1, 0, 0), new Vec3i(-1, 0, 0),
                new Vec3i(0, 0, 1), new Vec3i(0, 0, -1),
                new Vec3i(0, 1, 0), new Vec3i(0, -1, 0),
            };

            for (int i = 0; i < cells.Length; i++)
            {
                int px = worldCenterX + cells[i].X;
                int py = worldCenterY + cells[i].Y;
                int pz = worldCenterZ + cells[i].Z;

                if (py < 2 || py >= worldHeight - 1) continue;

                pos.Set(px, py, pz);
                blockAccessor.SetBlock(s_meteoriteIronId, pos);
            }
        }

        /// <summary>
        /// Measures the height spread of the 5x5 columns around the centre, skipping those outside
        /// the chunk. Example: heights from 100 to 103 with maxSlope 3 pass, and 100 to 104 fail.
        /// If no column is in range, the sentinels stay unchanged and the site is rejected.
        /// </summary>
        private static bool IsLocalTerrainStable(ushort[] terrain, int centerLx, int centerLz, int chunkSize, int maxSlope)
        {
            int min = int.MaxValue;
            int max = int.MinValue;

            for (int dz = -2; dz <= 2; dz++)
            {
                int lz = centerLz + dz;
                if (lz < 0 || lz >= chunkSize) continue;
                for (int dx = -2; dx <= 2; dx++)
                {
                    int lx = centerLx + dx;
                    if (lx < 0 || lx >= chunkSize) continue;
                    int h = terrain[lz * chunkSize + lx];
                    if (h < min) min = h;
                    if (h > max) max = h;
                }
            }

            if (min == int.MaxValue || max == int.MinValue) return false;
            return (max - min) <= maxSlope;
        }

        /// <summary>
        /// Returns suevite with probability sueviteChance when suevite exists, and otherwise the
        /// given rock. Suevite is the fallback when that rock id is unset. No draw is taken when
        /// suevite is missing.
        /// </summary>
        private static int SelectDevastationBlockId(Random rng, int fallbackRockId, double sueviteChance)
        {
            if (s_sueviteRockId > 0 && rng.NextDouble() < sueviteChance)
            {
                return s_sueviteRockId;
            }

            return fallbackRockId > 0 ? fallbackRockId : s_sueviteRockId;
        }

        /// <summary>
        /// Only plain suevite can become cracked, and any other id passes through unchanged. The
        /// rng is drawn only when the id is suevite and cracked suevite exists.
        /// </summary>
        private static int MaybeUseCrackedSuevite(int blockId, Random rng, double crackedChance)
        {
            if (blockId == s_sueviteRockId && s_crackedSueviteId > 0 && rng.NextDouble() < crackedChance)
            {
                return s_crackedSueviteId;
            }

            return blockId;
        }

        /// <summary>
        /// One roll per call decides whether the block at this position gets moss. When it passes,
        /// moss goes on the top face and the four side faces wherever the neighbour across that
        /// face is air. No roll is taken when moss is missing, its chance is zero, or the position
        /// is near the top of the world.
        /// </summary>
        private static void TryPlaceWeatheringOverlay(
            IWorldGenBlockAccessor blockAccessor,
            MeteoricCraterConfig cfg,
            Random rng,
            int worldX,
            int worldY,
            int worldZ,
            int worldHeight)
        {
            if (s_mossOverlayBlock == null || cfg.MossOverlayChance <= 0) return;
            if (worldY + 1 >= worldHeight - 1 || rng.NextDouble() > cfg.MossOverlayChance) return;

            BlockPos pos = new BlockPos(worldX, worldY, worldZ, 0);
            TrySetDecorOnFace(blockAccessor, pos, s_mossOverlayBlock, BlockFacing.UP);
            TrySetDecorOnFace(blockAccessor, pos, s_mossOverlayBlock, BlockFacing.NORTH);
            TrySetDecorOnFace(blockAccessor, pos, s_mossOverlayBlock, BlockFacing.EAST);
            TrySetDecorOnFace(blockAccessor, pos, s_mossOverlayBlock, BlockFacing.SOUTH);
            TrySetDecorOnFace(blockAccessor, pos, s_mossOverlayBlock, BlockFacing.WEST);
        }

        private static void TrySetDecorOnFace(
            IWorldGenBlockAccessor blockAccessor,
            BlockPos pos,
            Block decor,
            BlockFacing face)
        {
            // The face's normal gives the neighbour across that face; decor is set on that face of
            // pos only when the neighbour reads as air at the time of the call.
            BlockPos neighbor = pos.AddCopy(face.Normali.X, face.Normali.Y, face.Normali.Z);
            int neighborId = blockAccessor.GetBlockId(neighbor);
            if (neighborId == s_airId)
            {
                blockAccessor.SetDecor(decor, pos, face);
            }
        }

        /// <summary>
        /// Returns the block's id, or -1 when the code does not resolve.
        /// </summary>
        private static int ResolveBlockId(ICoreServerAPI api, string code)
        {
            Block b = api.World.GetBlock(new AssetLocation(code));
            return b != null ? b.Id : -1;
        }

        /// <summary>
        /// Returns the id of the first code that resolves above 0, or -1 when none does, so the
        /// order of the codes sets the preference.
        /// </summary>
        private static int ResolveFirstBlockId(ICoreServerAPI api, params string[] codes)
        {
            for (int i = 0; i < codes.Length; i++)
            {
                int id = ResolveBlockId(api, codes[i]);
                if (id > 0)
                {
                    return id;
                }
            }

            return -1;
        }

        /// <summary>
        /// Mixes the world seed with the column coordinates, so each column gets its own repeatable
        /// seed. Masking with int.MaxValue clears the sign bit and leaves a non-negative int.
        /// </summary>
        private static int CreateChunkSeed(long worldSeed, int chunkX, int chunkZ)
        {
            long mixed = worldSeed
                ^ (chunkX * 341873128712L)
                ^ (chunkZ * 132897987541L)
                ^ 6491889125509145020L;

            return (int)(mixed & int.MaxValue);
        }
    }
}
