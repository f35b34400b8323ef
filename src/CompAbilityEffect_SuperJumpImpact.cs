/*
 * Lands a leaping ground slam on the target cell, where the game's jump verb ends the leap. Apply
 * shakes the camera, then every living pawn within the radius but the caster takes blunt damage;
 * each one that survives is stunned and pushed straight away from the landing cell. Valid only
 * checks that the target cell lies on the caster's map. Every amount and count comes from
 * CompProperties_AbilitySuperJumpImpact through the JumpProps cast.
 */
using System.Linq;
using RimWorld;
using UnityEngine;
using Verse;

namespace TheBoysMod
{
    public class CompAbilityEffect_SuperJumpImpact : CompAbilityEffect
    {
        private CompProperties_AbilitySuperJumpImpact JumpProps =>
            (CompProperties_AbilitySuperJumpImpact)props;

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

            Find.CameraDriver.shaker.DoShake(JumpProps.screenShakeFactor);

            // Copied to a list first, because the knockback moves pawns while it is walked.
            foreach (Pawn pawn in GenRadial.RadialDistinctThingsAround(impactCell, map, JumpProps.radius, true).OfType<Pawn>().ToList())
            {
                if (pawn == caster || pawn.Dead)
                {
                    continue;
                }

                pawn.TakeDamage(new DamageInfo(
                    DamageDefOf.Blunt,
                    JumpProps.damageAmount,
                    JumpProps.armorPenetration,
                    -1f,
                    caster
                ));

                // A pawn that the slam killed is neither stunned nor moved.
                if (pawn.Dead)
                {
                    continue;
                }

                pawn.stances.stunner.StunFor(JumpProps.stunTicks, caster);
                Knockback(pawn, impactCell, map);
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
                    Messages.Message("Cannot jump there.", caster, MessageTypeDefOf.RejectInput, false);
                }

                return false;
            }

            return base.Valid(target, throwMessages);
        }

        private void Knockback(Pawn pawn, IntVec3 impactCell, Map map)
        {
            Vector3 direction = (pawn.Position - impactCell).ToVector3();
            direction.y = 0f;
            // A pawn on the landing cell itself has no direction to be pushed in, so it stays.
            if (direction.sqrMagnitude < 0.001f)
            {
                return;
            }

            direction.Normalize();
            Vector3 start = pawn.Position.ToVector3Shifted();
            IntVec3 destination = pawn.Position;
            // Walks outward one cell at a time and stops before the first cell off the map or
            // that the pawn cannot stand on, such as a wall.
            for (int i = 1; i <= JumpProps.knockbackCells; i++)
            {
                IntVec3 cell = (start + direction * i).ToIntVec3();
                if (!cell.InBounds(map) || !cell.Standable(map))
                {
                    break;
                }

                destination = cell;
            }

            pawn.Position = destination;
        }
    }
}
