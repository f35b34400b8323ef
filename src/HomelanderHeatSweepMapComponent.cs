/*
 * Plays out heat-beam sweeps over many ticks after the ability is cast. The map component holds
 * the running sweeps and ticks each one once per map tick. Each ActiveHomelanderHeatSweep copies
 * its settings when it is created. Every few ticks it fires a beam whose angle moves from one edge
 * of the arc to the other. When it reports that it is finished, the component drops it. Each beam
 * draws mote lines from the caster to an impact cell and sets off a small explosion there.
 */
using System.Collections.Generic;
using RimWorld;
using UnityEngine;
using Verse;

namespace TheBoysMod
{
    public class HomelanderHeatSweepMapComponent : MapComponent
    {
        /// <summary>
        /// Sweeps in progress on this map; an entry is removed on the tick its Tick call returns
        /// true.
        /// </summary>
        private readonly List<ActiveHomelanderHeatSweep> activeSweeps = new List<ActiveHomelanderHeatSweep>();

        public HomelanderHeatSweepMapComponent(Map map) : base(map)
        {
        }

        public void AddSweep(Pawn caster, Vector3 forward, float targetDistance, CompProperties_AbilityHomelanderHeatSweep sweepProps)
        {
            activeSweeps.Add(new ActiveHomelanderHeatSweep(caster, forward, targetDistance, sweepProps));
        }

        public override void MapComponentTick()
        {
            base.MapComponentTick();

            // Walks backward so that RemoveAt does not shift entries that have not been ticked
            // yet.
            for (int i = activeSweeps.Count - 1; i >= 0; i--)
            {
                if (activeSweeps[i].Tick(map))
                {
                    activeSweeps.RemoveAt(i);
                }
            }
        }
    }

    public class ActiveHomelanderHeatSweep
    {
        private readonly Pawn caster;
        private readonly Vector3 forward;
        private readonly ThingDef flashMoteDef;
        private readonly ThingDef trailMoteDef;
        private readonly float targetDistance;
        private readonly float sweepAngle;
        private readonly int sweepDurationTicks;
        private readonly int beamIntervalTicks;
        private readonly float beamEndOverdraw;
        private readonly float flashWidth;
        private readonly float trailWidth;
        private readonly float explosionRadius;
        private readonly int damageAmount;
        private readonly float armorPenetration;
        private readonly float chanceToStartFire;
        /// <summary>
        /// Ticks since the sweep began; this drives both the firing interval and the beam angle.
        /// </summary>
        private int ageTicks;

        public ActiveHomelanderHeatSweep(
            Pawn caster,
            Vector3 forward,
            float targetDistance,
            CompProperties_AbilityHomelanderHeatSweep sweepProps
        )
        {
            this.caster = caster;
            this.forward = forward.normalized;
            flashMoteDef = sweepProps.flashMoteDef;
            trailMoteDef = sweepProps.trailMoteDef;
            // Kept to at least one cell, so even a very close target gets a beam one cell long.
            this.targetDistance = Mathf.Clamp(targetDistance, 1f, sweepProps.range);
            sweepAngle = sweepProps.sweepAngle;
            // Both are floored at 1: the interval is a modulus divisor and the duration is a
            // fraction denominator, so zero would divide by zero.
            sweepDurationTicks = Mathf.Max(1, sweepProps.sweepDurationTicks);
            beamIntervalTicks = Mathf.Max(1, sweepProps.beamIntervalTicks);
            beamEndOverdraw = sweepProps.beamEndOverdraw;
            flashWidth = sweepProps.flashWidth;
            trailWidth = sweepProps.trailWidth;
            explosionRadius = sweepProps.explosionRadius;
            damageAmount = sweepProps.damageAmount;
            armorPenetration = sweepProps.armorPenetration;
            chanceToStartFire = sweepProps.chanceToStartFire;
        }

        public bool Tick(Map map)
        {
            // The sweep ends at once, with no further beams, if the caster dies, despawns or
            // leaves this map.
            if (caster == null || caster.Destroyed || caster.Dead || caster.Map != map || !caster.Spawned)
            {
                return true;
            }

            // The beam fires before the age is incremented, so the first beam goes out on the
            // sweep's first tick.
            if (ageTicks % beamIntervalTicks == 0)
            {
                FireCurrentBeam(map);
            }

            ageTicks++;
            // True once the age passes the duration, which tells the component to remove the
            // sweep.
            return ageTicks > sweepDurationTicks;
        }

        private void FireCurrentBeam(Map map)
        {
            // Progress runs from 0 at age 0 to 1 at age equal to the duration. Example with the
            // defaults (55 degrees, 75 ticks): age 30 gives progress 0.4 and an angle of -27.5 +
            // 0.4 × 55 = -5.5 degrees.
            float progress = sweepDurationTicks <= 1 ? 1f : (float)ageTicks / sweepDurationTicks;
            float angle = Mathf.Lerp(-sweepAngle * 0.5f, sweepAngle * 0.5f, progress);
            // Rotates the forward direction about the vertical axis to aim this beam within the
            // arc.
            Vector3 beamDirection = Quaternion.AngleAxis(angle, Vector3.up) * forward;
            // Each endpoint sits at the same distance from the caster's current cell, so the
            // impacts trace an arc that follows the caster if it moves.
            Vector3 targetVec = caster.Position.ToVector3Shifted() + beamDirection.normalized * targetDistance;
            IntVec3 impactCell = targetVec.ToIntVec3();

            // An off-map endpoint is pulled onto the nearest border cell, so the beam still fires
            // there.
            impactCell = ClampToMap(impactCell, map);
            if (!impactCell.InBounds(map))
            {
                return;
            }

            MakeHeatRayLine(map, impactCell);
            DetonateImpact(map, impactCell);
        }

        private void MakeHeatRayLine(Map map, IntVec3 impactCell)
        {
            // Runs from the caster's draw position, not its cell, to the center of the impact
            // cell.
            Vector3 start = caster.DrawPos;
            Vector3 end = impactCell.ToVector3Shifted();
            Vector3 lineDirection = end - start;
            lineDirection.y = 0f;

            if (lineDirection.sqrMagnitude > 0.001f)
            {
                // Lengthens both ends along the beam; this is skipped when the ends nearly
                // coincide and no direction exists, and a negative overdraw counts as zero.
                Vector3 overdraw = lineDirection.normalized * Mathf.Max(0f, beamEndOverdraw);
                start -= overdraw;
                end += overdraw;
            }

            // Both ends are raised to the meta overlay altitude so that the line draws above
            // things on the map.
            float altitude = AltitudeLayer.MetaOverlays.AltitudeFor();
            start.y = altitude;
            end.y = altitude;

            // The trail line is made before the flash line; each needs its def to be set, and the
            // two share endpoints but differ in width.
            if (trailMoteDef != null)
            {
                MoteMaker.MakeConnectingLine(start, end, trailMoteDef, map, trailWidth);
            }

            if (flashMoteDef != null)
            {
                MoteMaker.MakeConnectingLine(start, end, flashMoteDef, map, flashWidth);
            }
        }

        private void DetonateImpact(Map map, IntVec3 impactCell)
        {
            FleckMaker.ThrowMicroSparks(impactCell.ToVector3Shifted(), map);
            // Bomb damage with the sweep's radius, amount and penetration, the caster as
            // instigator and the configured chance to start fires; the other arguments are fixed
            // values.
            GenExplosion.DoExplosion(
                impactCell,
                map,
                explosionRadius,
                DamageDefOf.Bomb,
                caster,
                damageAmount,
                armorPenetration,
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
                chanceToStartFire,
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

        private static IntVec3 ClampToMap(IntVec3 cell, Map map)
        {
            // Sets y to 0 and clamps x and z into 0 to size − 1; on a map 250 wide, x = -3 becomes
            // 0 and x = 260 becomes 249.
            return new IntVec3(
                Mathf.Clamp(cell.x, 0, map.Size.x - 1),
                0,
                Mathf.Clamp(cell.z, 0, map.Size.z - 1)
            );
        }
    }
}
