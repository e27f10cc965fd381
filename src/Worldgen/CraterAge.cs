/*
 * Declares an enum with two crater age values, Old and Ancient.
 */
namespace CMImpact.Worldgen;

public enum CraterAge
{
    Old,
    Ancient
}
