/*
 * Kills one targeted living pawn outright and covers the spot in blood. Valid turns away missing,
 * dead or self targets before the cast. Apply then checks again that the victim is alive and on
 * the caster's map. It plays the sound, splashes and filth first, and only then deals the lethal
 * damage. Every amount and count comes from CompProperties_AbilityBloodControl through the
 * BloodProps cast.
 */
using System;
using RimWorld;
using UnityEngine;
using Verse;
using Verse.Sound;

namespace TheBoysMod
{
    public class CompAbilityEffect_BloodControl : CompAbilityEffect
    {
        private CompProperties_AbilityBloodControl BloodProps =>
            (CompProperties_AbilityBloodControl)props;

        public override void Apply(LocalTargetInfo target, LocalTargetInfo dest)
        {
            base.Apply(target, dest);

            Pawn caster = parent.pawn;
            Pawn victim = target.Pawn;

            // Checked again at apply time, because the victim may have died or left the map since
            // it was targeted; the effects below need its map and position.
            if (caster?.Map == null || victim == null || victim.Map != caster.Map || victim.Dead)
            {
                return;
            }

            Map map = victim.Map;
            IntVec3 center = victim.Position;

            // Blood effects go first, at the position read above, before the victim is killed.
            DoBloodEffects(victim, center, map);
            ApplyLethalDamage(caster, victim);
        }

        public override bool Valid(LocalTargetInfo target, bool throwMessages = false)
        {
            Pawn caster = parent.pawn;
            Pawn victim = target.Pawn;

            // Self-targeting is refused only here; Apply does not repeat that check.
            if (caster?.Map == null || victim == null || victim.Dead || victim == caster)
            {
                if (throwMessages)
                {
                    Messages.Message("Must target a living pawn.", caster, MessageTypeDefOf.RejectInput, false);
                }

                return false;
            }

            return base.Valid(target, throwMessages);
        }

        private void ApplyLethalDamage(Pawn caster, Pawn victim)
        {
            DamageInfo damageInfo = new DamageInfo(
                DamageDefOf.ExecutionCut,
                BloodProps.damageAmount,
                BloodProps.armorPenetration,
                -1f,
                caster,
                null,
                null,
                DamageInfo.SourceCategory.ThingOrUnknown,
                victim
            );

            // Armor, instant-kill protection and damage limits are all bypassed, so the configured
            // amount (9999 by default) lands in one hit.
            damageInfo.SetIgnoreArmor(true);
            damageInfo.SetIgnoreInstantKillProtection(true);
            damageInfo.SetAllowDamagePropagation(true);
            damageInfo.SetApplyAllDamage(true);

            victim.TakeDamage(damageInfo);

            // If the victim is still alive after the hit, Kill is called directly with the same
            // damage info.
            if (!victim.Dead)
            {
                victim.Kill(damageInfo);
            }
        }

        private void DoBloodEffects(Pawn victim, IntVec3 center, Map map)
        {
            SoundDefOf.Execute_Cut.PlayOneShot(new TargetInfo(center, map, false));

            // GetNamedSilentFail gives null for a missing def: the short splash then falls back to
            // dust puffs, and the long splash is skipped.
            FleckDef bloodSplash = DefDatabase<FleckDef>.GetNamedSilentFail("BloodSplash");
            FleckDef bloodSplashLong = DefDatabase<FleckDef>.GetNamedSilentFail("BloodSplashLong");

            for (int i = 0; i < BloodProps.bloodSplashCount; i++)
            {
                // Each splash lands at a random point in a disc around the victim's cell center,
                // between 0.05 and 1.1 cells out.
                Vector3 pos = center.ToVector3Shifted() + Rand.InsideUnitCircleVec3 * Rand.Range(0.05f, 1.1f);
                FleckMaker.ThrowExplosionInterior(pos, map, bloodSplash ?? FleckDefOf.DustPuff);

                if (bloodSplashLong != null && Rand.Chance(0.35f))
                {
                    FleckMaker.ThrowExplosionInterior(pos, map, bloodSplashLong);
                }
            }

            // Falls back to the standard blood filth when the race has no blood def; smears fall
            // back to that same filth def.
            ThingDef filthDef = victim.RaceProps?.BloodDef ?? ThingDef.Named("Filth_Blood");
            ThingDef smearDef = victim.RaceProps?.BloodSmearDef ?? filthDef;

            for (int i = 0; i < BloodProps.bloodFilthCount; i++)
            {
                IntVec3 cell = CellFinder.RandomClosewalkCellNear(center, map, BloodProps.bloodFilthRadius);
                // About 45% of the scattered pieces are smears and the rest are plain filth; with
                // the default 34 pieces, that is roughly 15 smears.
                ThingDef chosenDef = Rand.Chance(0.45f) ? smearDef : filthDef;
                FilthMaker.TryMakeFilth(cell, map, chosenDef, 1);
            }

            // A final pool of six filth units on the victim's own cell.
            FilthMaker.TryMakeFilth(center, map, filthDef, 6);
        }
    }
}
