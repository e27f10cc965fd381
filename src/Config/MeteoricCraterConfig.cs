namespace CMImpact.Config;

/// <summary>
/// Settings for impact crater generation. Call Normalize after loading so every value falls inside
/// the ranges set there.
/// </summary>
public class MeteoricCraterConfig
{
    public bool Enabled { get; set; } = true;
    public bool DebugLogging { get; set; } = false;

    // ---------------------------------------------------------
    // Impact frequency / size
    // ---------------------------------------------------------

    /// <summary>
    /// Chance per suitable land chunk-column for an impact candidate to exist.
    /// Keep this fairly low.
    /// </summary>
    public double ImpactChancePerChunkColumn { get; set; } = 0.008;

    /// <summary>
    /// Main crater radius range for the larger layout.
    /// </summary>
    public int MinCraterRadius { get; set; } = 3;
    public int MaxCraterRadius { get; set; } = 10;

    /// <summary>
    /// Max depth = about radius * DepthFactor.
    /// </summary>
    public double DepthFactor { get; set; } = 0.45;

    /// <summary>
    /// Extra raised rim width outside crater.
    /// </summary>
    public int RimWidth { get; set; } = 2;
    public int RimHeight { get; set; } = 1;

    /// <summary>
    /// Avoid crater exactly on chunk boundary exposure, high-risk shore stuff, etc.
    /// </summary>
    public int EdgeBuffer { get; set; } = 12;
    public int MaxWaterDepthForImpact { get; set; } = 1;
    public int MaxLocalSlope { get; set; } = 5;

    // ---------------------------------------------------------
    // Suevite / impact rock materials
    // ---------------------------------------------------------

    /// <summary>
    /// Crater floors commonly receive a thin suevite layer.
    /// </summary>
    public double SueviteFloorChance { get; set; } = 0.70;

    /// <summary>
    /// Some exposed crater-rim surface bits get covered with suevite debris.
    /// </summary>
    public double SueviteRimChance { get; set; } = 0.45;

    /// <summary>
    /// Occasionally replace suevite with cracked var.
    /// </summary>
    public double CrackedSueviteChance { get; set; } = 0.10;

    /// <summary>
    /// Geology props are optional, so defaults stay conservative.
    /// </summary>
    public int SueviteBoulderMinCount { get; set; } = 1;
    public int SueviteBoulderMaxCount { get; set; } = 3;

    // ---------------------------------------------------------
    // Ancient variants
    // ---------------------------------------------------------

    /// <summary>
    /// Chance that a spawned impact is routed to the ancient generator instead
    /// of the fresh crater carver. Old craters are buried/blocked by terrain
    /// later, so the ancient pass must not leave a visible fresh bowl behind.
    /// </summary>
    public double AncientCraterChance { get; set; } = 0.25;

    /// <summary>
    /// Multiplier for ancient crater depth.
    /// </summary>
    public double OldCraterDepthFactor { get; set; } = 0.55;

    /// <summary>
    /// How much the ancient crater shape is softened/refilled.
    /// 0 = stays sharp, 1 = fully refilled.
    /// </summary>
    public double OldCraterRefillRatio { get; set; } = 0.65;

    /// <summary>
    /// Chance to put moss at the base of very old craters.
    /// </summary>
    public double MossOverlayChance { get; set; } = 0.75;

    /// <summary>
    /// How deeply the ancient generator buries the former crater under a
    /// continuous lobe of the local terrain: {min, max} blocks of burial added
    /// to the area's own surface height, then smoothed. This is what makes old
    /// craters read as plain ground again - the natural terrain closes over
    /// them: flat bases get ordinary topsoil, slopes read as moraine relief.
    /// </summary>
    public int AncientBuryDepthMin { get; set; } = 12;
    public int AncientBuryDepthMax { get; set; } = 24;

    // ---------------------------------------------------------
    // Normalization
    // ---------------------------------------------------------

    public void Normalize()
    {
        // Chance values are clamped to 0..1. Out-of-range input is pulled to the nearest bound,
        // never rejected.
        if (ImpactChancePerChunkColumn < 0.0) ImpactChancePerChunkColumn = 0.0;
        if (ImpactChancePerChunkColumn > 1.0) ImpactChancePerChunkColumn = 1.0;

        if (MinCraterRadius < 3) MinCraterRadius = 3;
        // MinCraterRadius is clamped first, so this comparison uses the clamped value. For
        // example, Min 1 and Max 2 become 3 and 3. Neither radius has an upper bound.
        if (MaxCraterRadius < MinCraterRadius) MaxCraterRadius = MinCraterRadius;

        // Kept in 0.20..0.85. With radius 10 and the default 0.45, depth is about 4.5 blocks.
        if (DepthFactor < 0.20) DepthFactor = 0.20;
        if (DepthFactor > 0.85) DepthFactor = 0.85;

        if (RimWidth < 1) RimWidth = 1;
        if (RimHeight < 0) RimHeight = 0;

        // EdgeBuffer is at least 2. Water depth and slope limits may be 0, but never negative.
        if (EdgeBuffer < 2) EdgeBuffer = 2;
        if (MaxWaterDepthForImpact < 0) MaxWaterDepthForImpact = 0;
        if (MaxLocalSlope < 0) MaxLocalSlope = 0;

        if (SueviteFloorChance < 0.0) SueviteFloorChance = 0.0;
        if (SueviteFloorChance > 1.0) SueviteFloorChance = 1.0;

        if (SueviteRimChance < 0.0) SueviteRimChance = 0.0;
        if (SueviteRimChance > 1.0) SueviteRimChance = 1.0;

        if (CrackedSueviteChance < 0.0) CrackedSueviteChance = 0.0;
        if (CrackedSueviteChance > 1.0) CrackedSueviteChance = 1.0;

        // A count of 0 is allowed. A Max below Min is raised to Min.
        if (SueviteBoulderMinCount < 0) SueviteBoulderMinCount = 0;
        if (SueviteBoulderMaxCount < SueviteBoulderMinCount)
            SueviteBoulderMaxCount = SueviteBoulderMinCount;

        if (AncientCraterChance < 0.0) AncientCraterChance = 0.0;
        // Capped at 0.95 rather than 1.0, so this chance never reaches certainty.
        if (AncientCraterChance > 0.95) AncientCraterChance = 0.95;

        if (OldCraterDepthFactor < 0.10) OldCraterDepthFactor = 0.10;
        if (OldCraterDepthFactor > 1.00) OldCraterDepthFactor = 1.00;

        if (OldCraterRefillRatio < 0.0) OldCraterRefillRatio = 0.0;
        // Capped at 0.95, so the value 1 ("fully refilled") is never reached.
        if (OldCraterRefillRatio > 0.95) OldCraterRefillRatio = 0.95;

        if (MossOverlayChance < 0.0) MossOverlayChance = 0.0;
        if (MossOverlayChance > 1.0) MossOverlayChance = 1.0;

        // Burial is at least 2 blocks. A Max below Min is raised to it, so 12 and 5 become 12 and
        // 12.
        if (AncientBuryDepthMin < 2) AncientBuryDepthMin = 2;
        if (AncientBuryDepthMax < AncientBuryDepthMin)
            AncientBuryDepthMax = AncientBuryDepthMin;
    }
}
