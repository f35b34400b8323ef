// Does the game's part on the stand-in: loads the built mod folder (the first argument, else the
// current folder), gives a caster each ability from its AbilityDef, casts them on a small map and
// prints what each one did.
using System;
using System.Linq;
using RimWorld;
using Verse;

ModLoader.LoadModFolder(args.Length > 0 ? args[0] : ".");
Map map = new Map(40, 30);
map.walls.Add(new IntVec3(12, 0, 12));
Pawn caster = Spawn("Caster", 5, 15);
Pawn[] pawns = { caster, Spawn("Raider A", 10, 15), Spawn("Raider B", 16, 18), Spawn("Raider C", 24, 11),
    Spawn("Raider D", 32, 22), Spawn("Raider E", 30, 25), Spawn("Raider F", 16, 9) };
int explosions = 0, filth = 0, motes = 0, flecks = 0, sounds = 0, messages = 0;

Cast("TheBoys_BloodControl", pawns[1]);
Cast("TheBoys_HeatVision", new IntVec3(50, 0, 50));
Cast("TheBoys_HeatVision", pawns[2].Position);
Cast("TheBoys_HeatSweep", new IntVec3(25, 0, 15));
// The sweep plays out over the next 76 ticks.
for (int tick = 0; tick < 100; tick++)
{
    map.MapTick();
}

Console.WriteLine("  after 100 map ticks:");
Report();
// The game's jump verb carries the caster to the landing cell before the slam.
caster.Position = new IntVec3(30, 0, 22);
Cast("TheBoys_SuperJump", caster.Position);
caster.Position = new IntVec3(5, 0, 15);
Cast("TheBoys_ChestBlast", new IntVec3(25, 0, 15));

Pawn Spawn(string name, int x, int z) => (Pawn)GenSpawn.Spawn(new Pawn { Name = name }, new IntVec3(x, 0, z), map);

void Cast(string defName, LocalTargetInfo target)
{
    Ability ability = new Ability(caster, DefDatabase<AbilityDef>.GetNamedSilentFail(defName));
    bool valid = ability.ValidateTarget(target);
    Console.WriteLine($"{defName} on {(target.Pawn?.Name ?? target.Cell.ToString())}: {(valid ? "cast" : "refused")}");
    if (valid)
    {
        ability.Activate(target, LocalTargetInfo.Invalid);
    }

    Report();
}

void Report()
{
    Console.WriteLine($"  explosions: {map.explosions.Count - explosions} {string.Join(" ", map.explosions.Skip(explosions).Take(3).Select(e => e.center))}");
    Console.WriteLine($"  filth: {map.filth.Skip(filth).Sum(f => f.count)} units in {map.filth.Skip(filth).Select(f => f.cell).Distinct().Count()} cells;"
        + $" motes: {string.Join(", ", map.motes.Skip(motes).GroupBy(m => m.def).Select(g => $"{g.Count()} {g.Key}"))};"
        + $" flecks: {map.flecks.Count - flecks}; sounds: {string.Join(", ", map.sounds.Skip(sounds).Select(s => s.def))};"
        + $" camera shake: {Find.CameraDriver.shaker.CurShakeMag}");
    Console.WriteLine($"  messages: {string.Join(" | ", Messages.log.Skip(messages).Select(m => m.text))}");
    Console.WriteLine("  " + string.Join("; ", pawns.Select(p => $"{p.Name} at {p.Position} "
        + (p.Dead ? "dead" : $"{p.HitPoints} hp") + (p.stances.stunner.StunTicksLeft > 0 ? $", stunned {p.stances.stunner.StunTicksLeft}" : ""))));
    (explosions, filth, motes, flecks, sounds, messages) =
        (map.explosions.Count, map.filth.Count, map.motes.Count, map.flecks.Count, map.sounds.Count, Messages.log.Count);
}
