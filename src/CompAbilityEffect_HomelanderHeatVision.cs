/*
 * Fires one heat beam from the caster to a chosen cell and blows that cell up in the same call.
 * Valid and Apply both require the target cell to lie on the caster's map. Apply then draws the
 * beam, scatters sparks along its path and sets off the explosion. All of this uses the settings
 * read through HeatProps. The line drawing and explosion match those of each beam in the sweep,
 * but here they read the props directly rather than copied fields.
 */
using RimWorld;
using UnityEngine;
using Verse;

namespace TheBoysMod
{
    public class CompAbilityEffect_HomelanderHeatVision : CompAbilityEffect
    {
        private CompProperties_AbilityHomelanderHeatVision HeatProps =>
            (CompProperties_AbilityHomelanderHeatVision)props;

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

            // Visuals come first and then the explosion, both within this one call and with no
            // delay.
            MakeHeatRayVisual(caster, impactCell, map);
            DetonateImpact(caster, impactCell, map);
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
                    Messages.Message("Cannot use heat vision there.", caster, MessageTypeDefOf.RejectInput, false);
                }

                return false;
            }

            return base.Valid(target, throwMessages);
        }

        private void MakeHeatRayVisual(Pawn caster, IntVec3 impactCell, Map map)
        {
            MakeHeatRayLine(caster, impactCell, map);
            // Walks the cells on the straight line between caster and impact; each in-bounds cell
            // gets sparks with a 12% chance, so a 25-cell beam shows about three bursts.
            foreach (IntVec3 cell in GenSight.PointsOnLineOfSight(caster.Position, impactCell))
            {
                if (!cell.InBounds(map) || !Rand.Chance(0.12f))
                {
                    continue;
                }

                FleckMaker.ThrowMicroSparks(cell.ToVector3Shifted(), map);
            }
        }

        private void MakeHeatRayLine(Pawn caster, IntVec3 impactCell, Map map)
        {
            // Starts at the caster's draw position and ends at the center of the impact cell.
            Vector3 start = caster.DrawPos;
            Vector3 end = impactCell.ToVector3Shifted();
            Vector3 lineDirection = end - start;
            lineDirection.y = 0f;

            // Lengthens the line past both ends along its direction; this is skipped when the ends
            // nearly coincide, and a negative overdraw counts as zero.
            if (lineDirection.sqrMagnitude > 0.001f)
            {
                Vector3 overdraw = lineDirection.normalized * Mathf.Max(0f, HeatProps.beamEndOverdraw);
                start -= overdraw;
                end += overdraw;
            }

            // Both ends are raised to the meta overlay altitude so the beam draws over things on
            // the map.
            float altitude = AltitudeLayer.MetaOverlays.AltitudeFor();
            start.y = altitude;
            end.y = altitude;

            // The trail is made before the flash, and each is skipped if its def is unset; with
            // neither set, only the sparks show the beam.
            if (HeatProps.trailMoteDef != null)
            {
                MoteMaker.MakeConnectingLine(
                    start,
                    end,
                    HeatProps.trailMoteDef,
                    map,
                    HeatProps.trailWidth
                );
            }

            if (HeatProps.flashMoteDef != null)
            {
                MoteMaker.MakeConnectingLine(
                    start,
                    end,
                    HeatProps.flashMoteDef,
                    map,
                    HeatProps.flashWidth
                );
            }
        }

        private void DetonateImpact(Pawn caster, IntVec3 impactCell, Map map)
        {
            // Bomb explosion centered on the target, using the configured radius, damage,
            // penetration and fire chance, with the caster as instigator.
            GenExplosion.DoExplosion(
                impactCell,
                map,
                HeatProps.explosionRadius,
                DamageDefOf.Bomb,
                caster,
                HeatProps.damageAmount,
                HeatProps.armorPenetration,
                null,
                null,
                null,
                null,
                null,
                0f,
                1,
                null,
                null,
                255,
                false,
                null,
                0f,
                1,
                HeatProps.chanceToStartFire,
                false,
                null,
                null,
                null,
                true,
                1f,
                0f,
                true,
                null,
                1f,
                null,
                null,
                null,
                null
            );
        }
    }
}
