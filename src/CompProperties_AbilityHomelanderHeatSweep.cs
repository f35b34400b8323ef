/*
 * Default settings for the sweeping heat beam, copied into each ActiveHomelanderHeatSweep when a
 * sweep starts.
 */
using RimWorld;
using Verse;

namespace TheBoysMod
{
    public class CompProperties_AbilityHomelanderHeatSweep : CompProperties_AbilityEffect
    {
        public ThingDef flashMoteDef;
        public ThingDef trailMoteDef;
        public float range = 34f;
        public float sweepAngle = 55f;
        /// <summary>
        /// With these defaults, a beam fires every 3 ticks from age 0 through 75, which gives 26
        /// beams across the arc.
        /// </summary>
        public int sweepDurationTicks = 75;
        public int beamIntervalTicks = 3;
        /// <summary>
        /// Distance in cells that the drawn line extends past both of its ends.
        /// </summary>
        public float beamEndOverdraw = 1.8f;
        public float flashWidth = 0.26f;
        public float trailWidth = 0.12f;
        public float explosionRadius = 0.9f;
        public int damageAmount = 36;
        public float armorPenetration = 1.2f;
        public float chanceToStartFire = 0.55f;

        public CompProperties_AbilityHomelanderHeatSweep()
        {
            compClass = typeof(CompAbilityEffect_HomelanderHeatSweep);
        }
    }
}
