// Stand-in for the game: the RimWorld members that the mod calls. An Ability joins the comps as the
// game does: it makes each comp from its AbilityDef's comp properties and their compClass.
using System;
using System.Collections.Generic;
using System.Linq;
using Verse;

namespace RimWorld
{
    public class AbilityDef : Def
    {
        public List<CompProperties_AbilityEffect> comps = new List<CompProperties_AbilityEffect>();
    }

    public class CompProperties_AbilityEffect
    {
        public Type compClass;
    }

    public class CompAbilityEffect
    {
        public Ability parent;
        public CompProperties_AbilityEffect props;

        public virtual void Apply(LocalTargetInfo target, LocalTargetInfo dest)
        {
        }

        public virtual bool Valid(LocalTargetInfo target, bool throwMessages = false) => true;
    }

    public class Ability
    {
        public readonly Pawn pawn;
        public readonly AbilityDef def;
        public readonly List<CompAbilityEffect> comps;

        public Ability(Pawn pawn, AbilityDef def)
        {
            this.pawn = pawn;
            this.def = def;
            comps = def.comps.Select(props =>
            {
                CompAbilityEffect comp = (CompAbilityEffect)Activator.CreateInstance(props.compClass);
                comp.parent = this;
                comp.props = props;
                return comp;
            }).ToList();
        }

        /// <summary>What the game asks before a cast: every comp must find the target valid.</summary>
        public bool ValidateTarget(LocalTargetInfo target, bool showMessages = true) =>
            comps.All(c => c.Valid(target, showMessages));

        /// <summary>
        /// Calls each comp's Apply and returns true, nothing more; the game's Activate also starts
        /// the ability's cooldown.
        /// </summary>
        public bool Activate(LocalTargetInfo target, LocalTargetInfo dest)
        {
            comps.ForEach(c => c.Apply(target, dest));
            return true;
        }
    }

    public static class DamageDefOf
    {
        public static readonly DamageDef ExecutionCut = DefDatabase<DamageDef>.Core("ExecutionCut");
        public static readonly DamageDef Bomb = DefDatabase<DamageDef>.Core("Bomb");
        public static readonly DamageDef Blunt = DefDatabase<DamageDef>.Core("Blunt");
    }

    public static class SoundDefOf
    {
        public static readonly SoundDef Execute_Cut = DefDatabase<SoundDef>.Core("Execute_Cut");
    }

    public static class FleckDefOf
    {
        public static readonly FleckDef DustPuff = DefDatabase<FleckDef>.Core("DustPuff");
    }

    public static class MessageTypeDefOf
    {
        public static readonly MessageTypeDef RejectInput = DefDatabase<MessageTypeDef>.Core("RejectInput");
    }

    public static class FilthMaker
    {
        /// <summary>
        /// Appends an entry unless the cell is off the map or a wall; the game also thickens filth
        /// of the same kind already lying on the cell.
        /// </summary>
        public static bool TryMakeFilth(IntVec3 cell, Map map, ThingDef filthDef, int count = 1)
        {
            if (!cell.Standable(map))
            {
                return false;
            }

            map.filth.Add((cell, filthDef, count));
            return true;
        }
    }
}
