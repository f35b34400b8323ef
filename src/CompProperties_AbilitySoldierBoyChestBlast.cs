/*
 * Default settings for the forward cone of explosions: range and arcDegrees shape the cone,
 * originOffset keeps blasts away from the caster, and explosionEveryCells spaces them by distance.
 */
using RimWorld;
using UnityEngine;
using Verse;

namespace TheBoysMod
{
    public class CompProperties_AbilitySoldierBoyChestBlast : CompProperties_AbilityEffect
    {
        public float range = 20f;
        public float arcDegrees = 55f;
        public int originOffset = 2;
        public float explosionRadius = 1.8f;
        public int explosionEveryCells = 2;
        public int damageAmount = 160;
        public float armorPenetration = 2f;
        public float chanceToStartFire = 0.65f;

        public CompProperties_AbilitySoldierBoyChestBlast()
        {
            compClass = typeof(CompAbilityEffect_SoldierBoyChestBlast);
        }
    }
}
