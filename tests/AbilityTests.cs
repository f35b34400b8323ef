/*
 * Exercises the mod's five ability effects on a 40 by 30 map with the caster at (5,10). Each test
 * builds an ability from one comp properties object, casts it through ValidateTarget and then
 * Activate, and inspects what the map recorded: explosions, filth, flecks, motes and sounds, along
 * with pawn hit points, deaths, stuns and positions. Effects that play out over time are driven
 * forward with TickMap. The last test finds the mod folder, loads it, and checks that each def
 * wires up the expected comp class and beam motes.
 */
using System;
using System.IO;
using System.Linq;
using RimWorld;
using Verse;
using Xunit;

namespace TheBoysMod.Tests
{
    // One class, so that the stand-in's static message log and camera are not shared by parallel tests.
    public class AbilityTests
    {
        // The game loads the mod's assembly before it makes a map, whose components come from it.
        static AbilityTests() => typeof(HomelanderHeatSweepMapComponent).Assembly.GetTypes();

        /// <summary>
        /// Width 40 puts x = 45 off the map, which the rejection test relies on.
        /// </summary>
        private readonly Map map = new Map(40, 30);
        private readonly Pawn caster;

        /// <summary>
        /// xUnit creates a fresh instance for every test, so each one gets a new map and caster.
        /// Messages.log is static, though, so it is cleared here so that message assertions see
        /// only the current test's rejections.
        /// </summary>
        public AbilityTests()
        {
            caster = Spawn(map, 5, 10);
            Messages.log.Clear();
        }

        private static Pawn Spawn(Map map, int x, int z) => (Pawn)GenSpawn.Spawn(new Pawn(), new IntVec3(x, 0, z), map);

        /// <summary>
        /// Every ability built this way carries a single comp and belongs to the shared caster.
        /// </summary>
        private Ability Give(CompProperties_AbilityEffect props) =>
            new Ability(caster, new AbilityDef { defName = "Test", comps = { props } });

        private static IntVec3 Cell(int x, int z) => new IntVec3(x, 0, z);

        /// <summary>
        /// Asserting validity first makes a rejected target fail the test instead of letting
        /// Activate quietly do nothing.
        /// </summary>
        private static void Cast(Ability ability, LocalTargetInfo target)
        {
            Assert.True(ability.ValidateTarget(target));
            ability.Activate(target, LocalTargetInfo.Invalid);
        }

        /// <summary>
        /// One MapTick is one game tick; the heat sweep only fires its beams from these ticks.
        /// </summary>
        private void TickMap(int ticks)
        {
            for (int i = 0; i < ticks; i++)
            {
                map.MapTick();
            }
        }

        [Fact]
        public void BloodControlKillsTheVictimAndCoversItsCellInBlood()
        {
            Pawn victim = Spawn(map, 12, 12);
            // The bystander stands two cells from the victim, inside the blood radius but not a
            // target.
            Pawn bystander = Spawn(map, 14, 12);

            Cast(Give(new CompProperties_AbilityBloodControl()), victim);

            Assert.True(victim.Dead);
            Assert.Equal(DamageDefOf.ExecutionCut, victim.damageTaken[0].Def);
            Assert.Same(caster, victim.damageTaken[0].Instigator);
            Assert.False(bystander.Dead);
            Assert.Empty(bystander.damageTaken);
            Assert.Equal((SoundDefOf.Execute_Cut, victim.Position), map.sounds.Single());
            Assert.True(map.flecks.Count >= 26);
            // The filth count is 35, and the final entry is a pile of 6 on the victim's own cell;
            // every entry lies within 4 cells of the victim.
            Assert.Equal(35, map.filth.Count);
            Assert.Equal((victim.Position, victim.RaceProps.BloodDef, 6), map.filth.Last());
            Assert.All(map.filth, f => Assert.True((f.cell - victim.Position).LengthHorizontal <= 4f));
        }

        [Fact]
        public void BloodControlKillsAVictimThatItsHitLeavesAlive()
        {
            Pawn victim = Spawn(map, 12, 12);

            // One point of damage leaves 99 hit points, so the death asserted below has to come
            // from the ability killing the victim after its hit.
            Cast(Give(new CompProperties_AbilityBloodControl { damageAmount = 1 }), victim);

            Assert.Equal(99, victim.HitPoints);
            Assert.True(victim.Dead);
        }

        [Fact]
        public void HeatVisionDrawsTheBeamAndBlowsUpTheCell()
        {
            Pawn victim = Spawn(map, 15, 10);
            Pawn bystander = Spawn(map, 30, 25);
            ThingDef flash = new ThingDef { defName = "Flash" }, trail = new ThingDef { defName = "Trail" };

            Cast(Give(new CompProperties_AbilityHomelanderHeatVision { flashMoteDef = flash, trailMoteDef = trail }), victim.Position);

            // A single Bomb explosion of 95 at radius 1.7 on the target cell takes the victim from
            // 100 to 5. The bystander at (30,25) sits outside the radius.
            Assert.Equal((victim.Position, 1.7f, DamageDefOf.Bomb, 95, (Thing)caster), map.explosions.Single());
            Assert.Equal(5, victim.HitPoints);
            Assert.Equal(100, bystander.HitPoints);
            // The trail mote is spawned before the flash. The trail runs from behind the caster to
            // past the victim along x.
            Assert.Equal(new[] { trail, flash }, map.motes.Select(m => m.def));
            Assert.True(map.motes[0].start.x < caster.DrawPos.x && map.motes[0].end.x > victim.DrawPos.x);
        }

        [Fact]
        public void HeatSweepFiresTwentySixBeamsAcrossTheArcOverLaterTicks()
        {
            Pawn victim = Spawn(map, 25, 10);

            Cast(Give(new CompProperties_AbilityHomelanderHeatSweep { flashMoteDef = new ThingDef() }), victim.Position);
            // Casting triggers no explosions on its own; they all happen during later ticks.
            Assert.Empty(map.explosions);
            TickMap(100);

            Assert.Equal(26, map.explosions.Count);
            Assert.Equal(26, map.motes.Count);
            // The target at (25,10) is 20 cells from the caster, and every beam lands 19 to 21
            // cells away from it.
            Assert.All(map.explosions, e => Assert.InRange((e.center - caster.Position).LengthHorizontal, 19f, 21f));
            // The first beam lands above the target row and the last lands below it, so the sweep
            // crosses the arc from high z to low z.
            Assert.True(map.explosions.First().center.z > 12 && map.explosions.Last().center.z < 8);
            Assert.True(victim.HitPoints < 100);
        }

        [Fact]
        public void ChestBlastExplodesTheSeenRingsOfTheForwardCone()
        {
            Pawn victim = Spawn(map, 15, 11);

            Cast(Give(new CompProperties_AbilitySoldierBoyChestBlast()), Cell(25, 10));

            // Each explosion's distance from the caster is rounded to a whole ring number, then
            // duplicates are removed and the rest sorted.
            int[] rings = map.explosions.Select(e => (int)System.Math.Round((e.center - caster.Position).LengthHorizontal)).Distinct().OrderBy(d => d).ToArray();
            // Rings fall every 2 cells, from 2 out to the target's distance of 20.
            Assert.Equal(new[] { 2, 4, 6, 8, 10, 12, 14, 16, 18, 20 }, rings);
            Assert.Contains(map.explosions, e => e.center == Cell(7, 10));
            // The cell (8,10) lies 3 cells away, between two rings, so it is not hit. No explosion
            // lands behind the caster.
            Assert.DoesNotContain(map.explosions, e => e.center == Cell(8, 10) || e.center.x < caster.Position.x);
            Assert.True(victim.Dead);
        }

        [Fact]
        public void SuperJumpSlamsDamagesStunsAndPushesThePawnsAroundTheLandingCell()
        {
            // Moves the shared caster to (20,10) so that pawns can stand on every side of its
            // landing cell.
            GenSpawn.Spawn(caster, Cell(20, 10), map);
            Pawn east = Spawn(map, 22, 10), north = Spawn(map, 20, 13), far = Spawn(map, 30, 25);
            float shake = Find.CameraDriver.shaker.CurShakeMag;

            Cast(Give(new CompProperties_AbilitySuperJumpImpact()), Cell(20, 10));

            // The camera shake rises by 1.4, compared to three decimal places.
            Assert.Equal(1.4f, Find.CameraDriver.shaker.CurShakeMag - shake, 3);
            foreach (Pawn pawn in new[] { east, north })
            {
                // 100 minus 72 means each nearby pawn takes 28 Blunt damage, and each is stunned
                // for 180 ticks with the caster as the stunner.
                Assert.Equal(72, pawn.HitPoints);
                Assert.Equal(DamageDefOf.Blunt, pawn.damageTaken.Single().Def);
                Assert.Equal(180, pawn.stances.stunner.StunTicksLeft);
                Assert.Same(caster, pawn.stances.stunner.StunnedBy);
            }

            // Both pawns end 4 cells farther from the landing cell: east goes from x 22 to 26, and
            // north goes from z 13 to 17.
            Assert.Equal(Cell(26, 10), east.Position);
            Assert.Equal(Cell(20, 17), north.Position);
            Assert.Equal(100, far.HitPoints);
            Assert.Empty(caster.damageTaken);
            Assert.Equal(Cell(20, 10), caster.Position);
        }

        [Fact]
        public void EachAbilityRefusesATargetItCannotTakeWithItsMessage()
        {
            Pawn dead = Spawn(map, 8, 8);
            dead.Kill();
            Ability blood = Give(new CompProperties_AbilityBloodControl());
            // The caster itself, a dead pawn and an invalid target are all refused.
            Assert.False(blood.ValidateTarget(caster));
            Assert.False(blood.ValidateTarget(dead));
            Assert.False(blood.ValidateTarget(LocalTargetInfo.Invalid));

            IntVec3 offMap = Cell(45, 10);
            Assert.False(Give(new CompProperties_AbilityHomelanderHeatVision()).ValidateTarget(offMap));
            Assert.False(Give(new CompProperties_AbilityHomelanderHeatSweep()).ValidateTarget(offMap));
            Assert.False(Give(new CompProperties_AbilitySoldierBoyChestBlast()).ValidateTarget(offMap));
            Assert.False(Give(new CompProperties_AbilitySuperJumpImpact()).ValidateTarget(offMap));

            // One message is logged per refusal, in call order, and every one uses RejectInput.
            Assert.Equal(
                new[]
                {
                    "Must target a living pawn.", "Must target a living pawn.", "Must target a living pawn.",
                    "Cannot use heat vision there.", "Cannot sweep heat vision there.", "Cannot use chest blast there.",
                    "Cannot jump there.",
                },
                Messages.log.Select(m => m.text));
            Assert.All(Messages.log, m => Assert.Equal(MessageTypeDefOf.RejectInput, m.type));
        }

        [Fact]
        public void ApplyDoesNothingForAVictimOnAnotherMapOrTheCastersOwnCell()
        {
            Pawn elsewhere = Spawn(new Map(10, 10), 3, 3);
            // These Activate calls skip validation. The blood victim lives on a different 10 by 10
            // map, while the sweep and the chest blast aim at the caster's own cell.
            Give(new CompProperties_AbilityBloodControl()).Activate(elsewhere, LocalTargetInfo.Invalid);
            Give(new CompProperties_AbilityHomelanderHeatSweep()).Activate(caster.Position, LocalTargetInfo.Invalid);
            Give(new CompProperties_AbilitySoldierBoyChestBlast()).Activate(caster.Position, LocalTargetInfo.Invalid);
            TickMap(100);

            Assert.False(elsewhere.Dead);
            Assert.Empty(elsewhere.Map.filth);
            Assert.Empty(map.explosions);
        }

        [Fact]
        public void HeatSweepEndsWhenItsCasterDies()
        {
            // Ten ticks pass before the caster dies; at that point four beams have gone off, and
            // none follow in the remaining 100 ticks.
            Cast(Give(new CompProperties_AbilityHomelanderHeatSweep()), Cell(25, 10));
            TickMap(10);
            caster.Kill();
            TickMap(100);

            Assert.Equal(4, map.explosions.Count);
        }

        [Fact]
        public void HeatSweepPullsAnOffMapEndpointOntoTheBorder()
        {
            // Standing on the bottom row means half of the arc toward (15,0) would fall below z =
            // 0.
            GenSpawn.Spawn(caster, Cell(5, 0), map);

            Cast(Give(new CompProperties_AbilityHomelanderHeatSweep()), Cell(15, 0));
            TickMap(100);

            Assert.Equal(26, map.explosions.Count);
            // All 26 beams still fire, and some land on row 0 short of the target, meaning off-map
            // points were moved onto the border.
            Assert.Contains(map.explosions, e => e.center.z == 0 && e.center.x < 15);
        }

        [Fact]
        public void ChestBlastSparesTheCellsBehindAWall()
        {
            // The wall sits on the straight line from the caster to the target, between ring 2 and
            // ring 4.
            map.walls.Add(Cell(9, 10));

            Cast(Give(new CompProperties_AbilitySoldierBoyChestBlast()), Cell(25, 10));

            Assert.Contains(map.explosions, e => e.center == Cell(7, 10));
            Assert.Contains(map.explosions, e => e.center == Cell(17, 13));
            // Cells in line behind the wall are spared, while the off-line cell (17,13) on a
            // farther ring is still hit.
            Assert.DoesNotContain(map.explosions, e => e.center == Cell(11, 10) || e.center == Cell(17, 10));
        }

        [Fact]
        public void SuperJumpNeitherStunsNorMovesTheKilledAndStopsPushesAtTheEdgeAndWalls()
        {
            Map small = new Map(24, 16);
            // At 20 hit points, frail dies from the 28 damage. Edge would be pushed to x 26, but
            // the map is only 24 wide. Walled would be pushed to z 17, but a wall stands at z 15.
            Pawn jumper = Spawn(small, 20, 10), frail = Spawn(small, 19, 10), edge = Spawn(small, 22, 10), walled = Spawn(small, 20, 13);
            frail.HitPoints = 20;
            small.walls.Add(Cell(20, 15));

            new Ability(jumper, new AbilityDef { comps = { new CompProperties_AbilitySuperJumpImpact() } }).Activate(Cell(20, 10), LocalTargetInfo.Invalid);

            Assert.True(frail.Dead);
            Assert.Equal(0, frail.stances.stunner.StunTicksLeft);
            // The killed pawn remains on its cell without a stun.
            Assert.Equal(Cell(19, 10), frail.Position);
            // Pushes stop at the last cell on the map, x 23, and at the cell just before the wall,
            // z 14.
            Assert.Equal(Cell(23, 10), edge.Position);
            Assert.Equal(Cell(20, 14), walled.Position);
        }

        [Fact]
        public void TheModFolderHandsEachCompAndTheBeamMotesToTheGame()
        {
            string root = AppContext.BaseDirectory;
            // Climbs up from the test binary's directory until it reaches the folder holding
            // About/About.xml.
            while (!File.Exists(Path.Combine(root, "About", "About.xml")))
            {
                root = Path.GetDirectoryName(root);
            }

            ModLoader.LoadModFolder(root);

            AbilityDef Named(string defName) => DefDatabase<AbilityDef>.GetNamedSilentFail(defName);
            // Single also asserts that each ability def lists exactly one comp.
            Assert.Equal(typeof(CompAbilityEffect_BloodControl), Named("TheBoys_BloodControl").comps.Single().compClass);
            Assert.Equal(typeof(CompAbilityEffect_SoldierBoyChestBlast), Named("TheBoys_ChestBlast").comps.Single().compClass);
            Assert.Equal(typeof(CompAbilityEffect_SuperJumpImpact), Named("TheBoys_SuperJump").comps.Single().compClass);
            var vision = (CompProperties_AbilityHomelanderHeatVision)Named("TheBoys_HeatVision").comps.Single();
            var sweep = (CompProperties_AbilityHomelanderHeatSweep)Named("TheBoys_HeatSweep").comps.Single();
            Assert.Equal(typeof(CompAbilityEffect_HomelanderHeatVision), vision.compClass);
            Assert.Equal(typeof(CompAbilityEffect_HomelanderHeatSweep), sweep.compClass);
            ThingDef flash = ThingDef.Named("TheBoys_Mote_HeatBeamFlash"), trail = ThingDef.Named("TheBoys_Mote_HeatBeamTrail");
            Assert.NotNull(flash);
            Assert.NotNull(trail);
            // Heat vision and heat sweep both reference the same flash and trail mote defs.
            Assert.Equal((flash, trail), (vision.flashMoteDef, vision.trailMoteDef));
            Assert.Equal((flash, trail), (sweep.flashMoteDef, sweep.trailMoteDef));
        }
    }
}
