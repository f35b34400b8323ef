// Stand-in for the game: the Verse members that the mod calls, doing their work on a small map
// and keeping what they did on the map (or, for messages and the camera, in a static log) where a
// caller can read it back.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Verse
{
    public struct IntVec3 : IEquatable<IntVec3>
    {
        public int x, y, z;

        public IntVec3(int x, int y, int z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static IntVec3 Invalid => new IntVec3(-1000, -1000, -1000);
        public bool IsValid => y >= 0;
        public float LengthHorizontal => (float)Math.Sqrt(x * x + z * z);
        public Vector3 ToVector3() => new Vector3(x, y, z);
        public Vector3 ToVector3Shifted() => new Vector3(x + 0.5f, y, z + 0.5f);
        public bool InBounds(Map map) => x >= 0 && z >= 0 && x < map.Size.x && z < map.Size.z;
        /// <summary>
        /// Only walls make a cell unstandable here; the game also goes by buildings, impassable
        /// terrain and the like.
        /// </summary>
        public bool Standable(Map map) => InBounds(map) && !map.walls.Contains(this);

        public static IntVec3 operator +(IntVec3 a, IntVec3 b) => new IntVec3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static IntVec3 operator -(IntVec3 a, IntVec3 b) => new IntVec3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static bool operator ==(IntVec3 a, IntVec3 b) => a.Equals(b);
        public static bool operator !=(IntVec3 a, IntVec3 b) => !a.Equals(b);
        public bool Equals(IntVec3 other) => x == other.x && y == other.y && z == other.z;
        public override bool Equals(object obj) => obj is IntVec3 other && Equals(other);
        public override int GetHashCode() => (x * 397 ^ y) * 397 ^ z;
        public override string ToString() => $"({x}, {y}, {z})";
    }

    public static class Vector3Utility
    {
        public static IntVec3 ToIntVec3(this Vector3 v) => new IntVec3((int)Math.Floor(v.x), 0, (int)Math.Floor(v.z));
    }

    public struct LocalTargetInfo
    {
        private Thing thing;
        private IntVec3 cell;

        public static LocalTargetInfo Invalid => IntVec3.Invalid;
        public Pawn Pawn => thing as Pawn;
        public IntVec3 Cell => thing?.Position ?? cell;
        public bool IsValid => thing != null || cell.IsValid;

        public static implicit operator LocalTargetInfo(Thing thing) => new LocalTargetInfo { thing = thing };
        public static implicit operator LocalTargetInfo(IntVec3 cell) => new LocalTargetInfo { cell = cell };
    }

    public struct TargetInfo
    {
        public readonly IntVec3 Cell;
        public readonly Map Map;

        public TargetInfo(IntVec3 cell, Map map, bool allowNullMap = false)
        {
            Cell = cell;
            Map = map;
        }
    }

    /// <summary>A small map: its walls block sight and standing, and it keeps what happened on it.</summary>
    public class Map
    {
        public readonly IntVec3 Size;
        public readonly HashSet<IntVec3> walls = new HashSet<IntVec3>();
        public readonly List<Thing> things = new List<Thing>();
        public readonly List<(IntVec3 cell, ThingDef def, int count)> filth = new List<(IntVec3, ThingDef, int)>();
        public readonly List<(Vector3 start, Vector3 end, ThingDef def, float width)> motes = new List<(Vector3, Vector3, ThingDef, float)>();
        public readonly List<(Vector3 pos, FleckDef def)> flecks = new List<(Vector3, FleckDef)>();
        public readonly List<(IntVec3 center, float radius, DamageDef def, int amount, Thing instigator)> explosions = new List<(IntVec3, float, DamageDef, int, Thing)>();
        public readonly List<(SoundDef def, IntVec3 cell)> sounds = new List<(SoundDef, IntVec3)>();
        private readonly List<MapComponent> components;

        /// <summary>Like the game, makes one of every MapComponent subclass that is loaded.</summary>
        public Map(int sizeX, int sizeZ)
        {
            Size = new IntVec3(sizeX, 1, sizeZ);
            components = GenTypes.AllTypes
                .Where(t => t.IsSubclassOf(typeof(MapComponent)) && !t.IsAbstract)
                .Select(t => (MapComponent)Activator.CreateInstance(t, this))
                .ToList();
        }

        public T GetComponent<T>() where T : MapComponent => components.OfType<T>().FirstOrDefault();

        public void MapTick() => components.ForEach(c => c.MapComponentTick());
    }

    public abstract class MapComponent
    {
        public Map map;

        protected MapComponent(Map map) => this.map = map;

        public virtual void MapComponentTick()
        {
        }
    }

    public class Thing
    {
        public IntVec3 Position;
        public int HitPoints = 100;
        public bool Destroyed;
        public readonly List<DamageInfo> damageTaken = new List<DamageInfo>();

        public Map Map { get; internal set; }
        public bool Spawned => Map != null;
        public Vector3 DrawPos => Position.ToVector3Shifted();

        /// <summary>
        /// Ignores armor, the damage def and every flag, and just takes the amount off HitPoints,
        /// which start at 100 for every thing; the game goes through the damage worker and, for
        /// pawns, their health.
        /// </summary>
        public void TakeDamage(DamageInfo dinfo)
        {
            if (Destroyed || this is Pawn { Dead: true })
            {
                return;
            }

            damageTaken.Add(dinfo);
            HitPoints -= (int)dinfo.Amount;
            if (HitPoints <= 0)
            {
                Kill(dinfo);
            }
        }

        /// <summary>
        /// Only sets a flag: the thing keeps its Map and stays in map.things, so it still counts as
        /// Spawned, whereas the game's Kill destroys and despawns it.
        /// </summary>
        public virtual void Kill(DamageInfo? dinfo = null) => Destroyed = true;
    }

    /// <summary>A dead pawn stays on its cell, standing in for its corpse.</summary>
    public class Pawn : Thing
    {
        /// <summary>
        /// A plain string here; the game's Pawn.Name is a Name object.
        /// </summary>
        public string Name;
        public bool Dead;
        public RaceProperties RaceProps = new RaceProperties();
        public Pawn_StanceTracker stances = new Pawn_StanceTracker();

        public override void Kill(DamageInfo? dinfo = null) => Dead = true;
        public override string ToString() => Name;
    }

    public class RaceProperties
    {
        public ThingDef BloodDef = DefDatabase<ThingDef>.Core("Filth_Blood");
        public ThingDef BloodSmearDef = DefDatabase<ThingDef>.Core("Filth_BloodSmear");
    }

    public class Pawn_StanceTracker
    {
        public StunHandler stunner = new StunHandler();
    }

    public class StunHandler
    {
        public int StunTicksLeft;
        public Thing StunnedBy;

        /// <summary>
        /// Nothing in this stub ever counts StunTicksLeft down, unlike the game, which lowers it
        /// each tick, so a stun here lasts for good.
        /// </summary>
        public void StunFor(int ticks, Thing instigator)
        {
            StunTicksLeft = Math.Max(StunTicksLeft, ticks);
            StunnedBy = instigator;
        }
    }

    public static class GenSpawn
    {
        public static Thing Spawn(Thing thing, IntVec3 cell, Map map)
        {
            thing.Position = cell;
            thing.Map = map;
            map.things.Add(thing);
            return thing;
        }
    }

    public struct DamageInfo
    {
        public enum SourceCategory
        {
            ThingOrUnknown
        }

        /// <summary>
        /// The angle, hit part, weapon, category and intended target are dropped rather than kept
        /// as the game's DamageInfo keeps them.
        /// </summary>
        public DamageInfo(DamageDef def, float amount, float armorPenetration = 0f, float angle = -1f, Thing instigator = null,
            object hitPart = null, ThingDef weapon = null, SourceCategory category = SourceCategory.ThingOrUnknown, Thing intendedTarget = null)
        {
            this = default;
            Def = def;
            Amount = amount;
            ArmorPenetration = armorPenetration;
            Instigator = instigator;
        }

        public DamageDef Def { get; }
        public float Amount { get; }
        public float ArmorPenetration { get; }
        public Thing Instigator { get; }
        public bool IgnoreArmor { get; private set; }
        public bool IgnoreInstantKillProtection { get; private set; }
        public bool AllowDamagePropagation { get; private set; }
        public bool ApplyAllDamage { get; private set; }

        public void SetIgnoreArmor(bool value) => IgnoreArmor = value;
        public void SetIgnoreInstantKillProtection(bool value) => IgnoreInstantKillProtection = value;
        public void SetAllowDamagePropagation(bool value) => AllowDamagePropagation = value;
        public void SetApplyAllDamage(bool value) => ApplyAllDamage = value;
    }

    public class Def
    {
        public string defName;

        public override string ToString() => defName;
    }

    public class ThingDef : Def
    {
        public static ThingDef Named(string defName) => DefDatabase<ThingDef>.GetNamedSilentFail(defName);
    }

    public class FleckDef : Def
    {
    }

    public class DamageDef : Def
    {
    }

    public class SoundDef : Def
    {
    }

    public class MessageTypeDef : Def
    {
    }

    public static class DefDatabase<T> where T : Def, new()
    {
        private static readonly Dictionary<string, T> defs = new Dictionary<string, T>();

        public static IEnumerable<T> AllDefs => defs.Values;

        public static void Add(T def) => defs[def.defName] = def;

        public static T GetNamedSilentFail(string defName) => defs.TryGetValue(defName, out T def) ? def : null;

        /// <summary>A def that the game's own Core mod would define.</summary>
        internal static T Core(string defName)
        {
            if (!defs.ContainsKey(defName))
            {
                Add(new T { defName = defName });
            }

            return defs[defName];
        }
    }

    public static class GenTypes
    {
        public static IEnumerable<Type> AllTypes => AppDomain.CurrentDomain.GetAssemblies().SelectMany(a =>
        {
            try
            {
                return a.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null).ToArray();
            }
        });

        public static Type Named(string name) => AllTypes.FirstOrDefault(t =>
            t.FullName == name || t.FullName == "Verse." + name || t.FullName == "RimWorld." + name);
    }

    public static class Rand
    {
        /// <summary>
        /// Unseeded System.Random, so runs differ; the game's Rand works from a seed it can push
        /// and pop.
        /// </summary>
        private static readonly System.Random random = new System.Random();

        public static float Value => (float)random.NextDouble();
        public static bool Chance(float chance) => Value < chance;
        public static float Range(float min, float max) => min + (max - min) * Value;

        public static Vector3 InsideUnitCircleVec3
        {
            get
            {
                Vector3 v;
                do
                {
                    v = new Vector3(Range(-1f, 1f), 0f, Range(-1f, 1f));
                }
                while (v.sqrMagnitude > 1f);
                return v;
            }
        }
    }

    public static class CellFinder
    {
        /// <summary>A random standable cell within the radius, or the root when there is none.</summary>
        public static IntVec3 RandomClosewalkCellNear(IntVec3 root, Map map, int radius)
        {
            List<IntVec3> cells = GenRadial.RadialCellsAround(root, radius, true).Where(c => c.Standable(map)).ToList();
            return cells.Count == 0 ? root : cells[(int)(Rand.Value * cells.Count) % cells.Count];
        }
    }

    public static class GenRadial
    {
        public static IEnumerable<IntVec3> RadialCellsAround(IntVec3 center, float radius, bool useCenter)
        {
            int r = (int)Math.Ceiling(radius);
            return from dx in Enumerable.Range(-r, 2 * r + 1)
                   from dz in Enumerable.Range(-r, 2 * r + 1)
                   let offset = new IntVec3(dx, 0, dz)
                   where offset.LengthHorizontal <= radius && (useCenter || dx != 0 || dz != 0)
                   orderby offset.LengthHorizontal
                   select center + offset;
        }

        public static IEnumerable<Thing> RadialDistinctThingsAround(IntVec3 center, Map map, float radius, bool useCenter)
        {
            HashSet<IntVec3> cells = new HashSet<IntVec3>(RadialCellsAround(center, radius, useCenter));
            // Builds the whole list at once, dead pawns included; the game's version yields things
            // lazily from the thing grid.
            return map.things.Where(t => cells.Contains(t.Position)).ToList();
        }
    }

    public static class GenSight
    {
        /// <summary>The cells on the straight line from start to end, both included.</summary>
        public static IEnumerable<IntVec3> PointsOnLineOfSight(IntVec3 start, IntVec3 end)
        {
            int dx = Math.Abs(end.x - start.x), dz = Math.Abs(end.z - start.z);
            int stepX = start.x < end.x ? 1 : -1, stepZ = start.z < end.z ? 1 : -1;
            int error = dx - dz;
            IntVec3 cell = start;
            while (true)
            {
                yield return cell;
                if (cell.x == end.x && cell.z == end.z)
                {
                    yield break;
                }

                int twice = 2 * error;
                if (twice > -dz)
                {
                    error -= dz;
                    cell.x += stepX;
                }

                if (twice < dx)
                {
                    error += dx;
                    cell.z += stepZ;
                }
            }
        }

        /// <summary>False when a wall stands on a cell between the two ends.</summary>
        public static bool LineOfSight(IntVec3 start, IntVec3 end, Map map) =>
            !PointsOnLineOfSight(start, end).Any(c => c != start && c != end && map.walls.Contains(c));
    }

    public static class GenExplosion
    {
        /// <summary>Damages every thing in the radius, with the instigator; the other arguments are not used here.</summary>
        public static void DoExplosion(IntVec3 center, Map map, float radius, DamageDef damType, Thing instigator,
            int damAmount, float armorPenetration, object arg8, object arg9, object arg10, object arg11, object arg12,
            float arg13, int arg14, object arg15, object arg16, int arg17, bool arg18, object arg19, float arg20,
            int arg21, float chanceToStartFire, bool arg23, object arg24, object arg25, object arg26, bool arg27,
            float arg28, float arg29, bool arg30, object arg31, float arg32, object arg33, object arg34, object arg35,
            object arg36)
        {
            // Records the blast and damages every thing in the radius at once, walls or not; the
            // game spawns an explosion that spreads over ticks and skips cells it cannot see from
            // the center.
            map.explosions.Add((center, radius, damType, damAmount, instigator));
            foreach (Thing thing in GenRadial.RadialDistinctThingsAround(center, map, radius, true))
            {
                thing.TakeDamage(new DamageInfo(damType, damAmount, armorPenetration, -1f, instigator));
            }
        }
    }

    public static class MoteMaker
    {
        public static void MakeConnectingLine(Vector3 start, Vector3 end, ThingDef moteType, Map map, float width = 1f) =>
            map.motes.Add((start, end, moteType, width));
    }

    public static class FleckMaker
    {
        public static void ThrowExplosionInterior(Vector3 loc, Map map, FleckDef fleckDef) => map.flecks.Add((loc, fleckDef));

        public static void ThrowMicroSparks(Vector3 loc, Map map) => map.flecks.Add((loc, DefDatabase<FleckDef>.Core("MicroSparks")));
    }

    public enum AltitudeLayer
    {
        MetaOverlays = 30
    }

    public static class AltitudeLayerUtility
    {
        public static float AltitudeFor(this AltitudeLayer layer) => (float)layer * 0.4f;
    }

    public static class Messages
    {
        public static readonly List<(string text, MessageTypeDef type)> log = new List<(string, MessageTypeDef)>();

        /// <summary>
        /// Only logs the text and type; nothing is shown, and the look target and historical flag
        /// are ignored.
        /// </summary>
        public static void Message(string text, Thing lookTarget, MessageTypeDef type, bool historical = true) => log.Add((text, type));
    }

    public static class Find
    {
        public static readonly CameraDriver CameraDriver = new CameraDriver();
    }

    public class CameraDriver
    {
        public readonly CameraShaker shaker = new CameraShaker();
    }

    public class CameraShaker
    {
        public float CurShakeMag;

        /// <summary>
        /// Shakes add up and never fade here; the game's shake dies down over time.
        /// </summary>
        public void DoShake(float magnitude) => CurShakeMag += magnitude;
    }
}

namespace Verse.Sound
{
    public static class SoundStarter
    {
        public static void PlayOneShot(this SoundDef soundDef, TargetInfo info) => info.Map.sounds.Add((soundDef, info.Cell));
    }
}
