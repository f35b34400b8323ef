/*
 * Default values for the leaping ground-slam settings; the constructor sets
 * CompAbilityEffect_SuperJumpImpact as the effect class given these props.
 */
using RimWorld;
using Verse;

namespace TheBoysMod
{
    public class CompProperties_AbilitySuperJumpImpact : CompProperties_AbilityEffect
    {
        public float radius = 4.2f;
        public int damageAmount = 28;
        public float armorPenetration = 0.45f;
        public int stunTicks = 180;
        public int knockbackCells = 4;
        public float screenShakeFactor = 1.4f;

        public CompProperties_AbilitySuperJumpImpact()
        {
            compClass = typeof(CompAbilityEffect_SuperJumpImpact);
        }
    }
}
