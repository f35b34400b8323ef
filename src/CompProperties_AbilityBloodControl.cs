/*
 * Default settings for the blood kill, bound by the constructor to CompAbilityEffect_BloodControl,
 * which reads them through props.
 */
using RimWorld;
using Verse;

namespace TheBoysMod
{
    public class CompProperties_AbilityBloodControl : CompProperties_AbilityEffect
    {
        public int damageAmount = 9999;
        public float armorPenetration = 999f;
        public int bloodFilthCount = 34;
        /// <summary>
        /// Radius in cells for the walkable-cell search that places each scattered blood filth
        /// piece.
        /// </summary>
        public int bloodFilthRadius = 4;
        public int bloodSplashCount = 26;

        public CompProperties_AbilityBloodControl()
        {
            compClass = typeof(CompAbilityEffect_BloodControl);
        }
    }
}
