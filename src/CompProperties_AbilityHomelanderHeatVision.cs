/*
 * Default settings for the single heat-vision blast: beam visuals plus an explosion that, by
 * default, has a larger radius, damage and fire chance than each beam of the sweep.
 */
using RimWorld;
using Verse;

namespace TheBoysMod
{
    public class CompProperties_AbilityHomelanderHeatVision : CompProperties_AbilityEffect
    {
        public ThingDef flashMoteDef;
        public ThingDef trailMoteDef;
        /// <summary>
        /// Distance in cells that the drawn beam extends past the caster and past the impact cell.
        /// </summary>
        public float beamEndOverdraw = 1.8f;
        public float flashWidth = 0.38f;
        public float trailWidth = 0.18f;
        public float explosionRadius = 1.7f;
        public int damageAmount = 95;
        public float armorPenetration = 2f;
        public float chanceToStartFire = 0.85f;

        public CompProperties_AbilityHomelanderHeatVision()
        {
            compClass = typeof(CompAbilityEffect_HomelanderHeatVision);
        }
    }
}
