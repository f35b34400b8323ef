/*
 * Starts a heat-beam sweep toward the chosen cell; it deals no damage itself. Apply turns the
 * target into a flat unit direction and a distance capped at the range. It passes both, with the
 * settings, to the map's HomelanderHeatSweepMapComponent, which fires the beams on later ticks.
 * Valid only checks that the target cell lies on the caster's map.
 */
using RimWorld;
using UnityEngine;
using Verse;

namespace TheBoysMod
{
    public class CompAbilityEffect_HomelanderHeatSweep : CompAbilityEffect
    {
        private CompProperties_AbilityHomelanderHeatSweep SweepProps =>
            (CompProperties_AbilityHomelanderHeatSweep)props;

        public override void Apply(LocalTargetInfo target, LocalTargetInfo dest)
        {
            base.Apply(target, dest);

            Pawn caster = parent.pawn;
            if (caster?.Map == null || !target.IsValid)
            {
                return;
            }

            IntVec3 impactCell = target.Cell;
            Map map = caster.Map;
            if (!impactCell.InBounds(map))
            {
                return;
            }

            Vector3 direction = (impactCell - caster.Position).ToVector3();
            direction.y = 0f;
            // Targeting the caster's own cell gives a zero direction that cannot be normalized, so
            // no sweep starts.
            if (direction.sqrMagnitude < 0.001f)
            {
                return;
            }

            // Example: a target 50 cells away with the default range of 34 gives a distance of 34.
            float distance = Mathf.Min(direction.magnitude, SweepProps.range);
            direction.Normalize();
            map.GetComponent<HomelanderHeatSweepMapComponent>().AddSweep(caster, direction, distance, SweepProps);
        }

        public override bool Valid(LocalTargetInfo target, bool throwMessages = false)
        {
            Pawn caster = parent.pawn;
            if (caster?.Map == null)
            {
                return false;
            }

            if (!target.IsValid || !target.Cell.InBounds(caster.Map))
            {
                if (throwMessages)
                {
                    Messages.Message("Cannot sweep heat vision there.", caster, MessageTypeDefOf.RejectInput, false);
                }

                return false;
            }

            return base.Valid(target, throwMessages);
        }
    }
}
