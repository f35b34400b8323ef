/*
 * Fills a forward cone with explosions in a single cast. Apply takes a flat unit direction toward
 * the target and asks ConeCells for every map cell inside the range and arc. From those it keeps
 * the cells in the caster's line of sight whose rounded distance is at least the offset and a
 * multiple of the spacing. Each kept cell gets its own bomb explosion. Valid only checks that the
 * target cell lies on the caster's map.
 */
using System.Collections.Generic;
using RimWorld;
using UnityEngine;
using Verse;

namespace TheBoysMod
{
    public class CompAbilityEffect_SoldierBoyChestBlast : CompAbilityEffect
    {
        private CompProperties_AbilitySoldierBoyChestBlast BlastProps =>
            (CompProperties_AbilitySoldierBoyChestBlast)props;

        public override void Apply(LocalTargetInfo target, LocalTargetInfo dest)
        {
            base.Apply(target, dest);

            Pawn caster = parent.pawn;
            if (caster?.Map == null || !target.IsValid)
            {
                return;
            }

            IntVec3 origin = caster.Position;
            IntVec3 targetCell = target.Cell;
            Vector3 direction = (targetCell - origin).ToVector3();
            direction.y = 0f;
            // Targeting the caster's own cell gives no direction, so nothing explodes.
            if (direction.sqrMagnitude < 0.001f)
            {
                return;
            }

            direction.Normalize();
            // Makes sure each cell is exploded at most once per cast.
            HashSet<IntVec3> usedCells = new HashSet<IntVec3>();

            foreach (IntVec3 cell in ConeCells(origin, direction, caster.Map))
            {
                // Cells the caster cannot see from its own cell, such as those behind walls, get
                // no explosion.
                if (!cell.InBounds(caster.Map) || !GenSight.LineOfSight(origin, cell, caster.Map))
                {
                    continue;
                }

                // Rounded straight-line distance. With the defaults (offset 2, spacing 2), a cell
                // 3.6 away rounds to 4 and explodes, while one 2.9 away rounds to 3 and is
                // skipped; blasts therefore fall on rings at about 2, 4, 6 … 20 cells, with many
                // cells per ring.
                int distance = Mathf.RoundToInt((cell - origin).LengthHorizontal);
                // The spacing is floored at 1 so the modulus never divides by zero.
                if (distance < BlastProps.originOffset || distance % Mathf.Max(1, BlastProps.explosionEveryCells) != 0)
                {
                    continue;
                }

                if (!usedCells.Add(cell))
                {
                    continue;
                }

                GenExplosion.DoExplosion(
                    cell,
                    caster.Map,
                    BlastProps.explosionRadius,
                    DamageDefOf.Bomb,
                    caster,
                    BlastProps.damageAmount,
                    BlastProps.armorPenetration,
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
                    BlastProps.chanceToStartFire,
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
                    Messages.Message("Cannot use chest blast there.", caster, MessageTypeDefOf.RejectInput, false);
                }

                return false;
            }

            return base.Valid(target, throwMessages);
        }

        private IEnumerable<IntVec3> ConeCells(IntVec3 origin, Vector3 direction, Map map)
        {
            // A cell is inside the cone when the dot product of the unit vectors is at least the
            // cosine of half the arc; 55 degrees gives half of 27.5 degrees and a cutoff of about
            // 0.887.
            float halfArcCos = Mathf.Cos(BlastProps.arcDegrees * 0.5f * Mathf.Deg2Rad);
            // The search radius is rounded up so a fractional range still covers every candidate;
            // the exact distance is tested below.
            int radius = Mathf.CeilToInt(BlastProps.range);
            foreach (IntVec3 cell in GenRadial.RadialCellsAround(origin, radius, true))
            {
                // Skipping the origin also avoids normalizing a zero vector.
                if (cell == origin || !cell.InBounds(map))
                {
                    continue;
                }

                Vector3 toCell = (cell - origin).ToVector3();
                toCell.y = 0f;
                float distance = toCell.magnitude;
                // Keeps cells whose exact distance falls between originOffset and the range, both
                // ends included.
                if (distance > BlastProps.range || distance < BlastProps.originOffset)
                {
                    continue;
                }

                toCell.Normalize();
                if (Vector3.Dot(direction, toCell) < halfArcCos)
                {
                    continue;
                }

                yield return cell;
            }
        }
    }
}
