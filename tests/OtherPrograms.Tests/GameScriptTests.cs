/*
 * Runs the example game script host against a fresh copy of its G&P scripts, pressing one key, and
 * reads back the saved step from the scripts' ini file. StoryStepAfterPressing copies the scripts
 * into a new temporary folder, rewrites the saved step and the [CT] shop entries, calls Main with
 * the folder and key, then runs the optional callback before restoring the working directory. The
 * tests check the branch a key chooses, how play goes on from a saved step, and that a stocked
 * shop sells and credits the player.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace OtherPrograms.Tests
{
    public class GameScriptTests
    {
        static int StoryStepAfterPressing(string key, int savedStep = 0, string shop = "Empty", int stock = 0, System.Action played = null)
        {
            // A random folder per call, so every run starts from the unchanged shipped scripts.
            var game = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            var source = Path.GetFullPath(Path.Combine("..", "..", "..", "..", "..", "examples", "GameScriptHost", "game", "scripts", "G&P"));
            Directory.CreateDirectory(Path.Combine(game, "scripts", "G&P"));
            foreach (var file in Directory.GetFiles(source))
                File.Copy(file, Path.Combine(game, "scripts", "G&P", Path.GetFileName(file)));
            var ini = Path.Combine(game, "scripts", "G&P", "G&P.ini");
            // Each Replace only takes effect where the text matches exactly; the [CT] pattern
            // needs lines ending in \n alone.
            File.WriteAllText(ini, File.ReadAllText(ini).Replace("0x92123=0", "0x92123=" + savedStep).Replace("[CT]\nWEBNAME=Empty\nSTOCK=0", $"[CT]\nWEBNAME={shop}\nSTOCK={stock}"));

            var old = Directory.GetCurrentDirectory();
            // The callback runs before the directory is restored, so its relative scripts path
            // resolves in the directory Main left.
            try { GameScriptHost.Program.Main(new[] { game, key }); played?.Invoke(); }
            finally { Directory.SetCurrentDirectory(old); }

            var line = File.ReadAllLines(Path.Combine(game, "scripts", "G&P", "G&P.ini")).First(l => l.StartsWith("0x92123="));
            return int.Parse(line.Substring("0x92123=".Length));
        }

        [Fact]
        public void IntroKey_ChoosesTheMastersBranch_AndSavesIt()
        {
            var first = StoryStepAfterPressing("E");
            // E leads to a step from 1 to 99, while R leads to 100 or more.
            Assert.InRange(first, 1, 99);
            Assert.True(StoryStepAfterPressing("R") >= 100);
        }

        [Fact]
        public void GameSavedAtTheMastersMessage_GoesOnToTheMeetingWithH()
        {
            Assert.Equal(4, StoryStepAfterPressing("H", savedStep: 2));
        }

        [Fact]
        public void ShopWithStock_SellsOnTheNextDay_AndTheSaleIsCredited()
        {
            var money = GTA.Game.Player.Money;
            // The game loaded again on the folder played, a shop with stock: a tick, the game's day passes, a tick.
            StoryStepAfterPressing("H", shop: "Shop", stock: 100, played: () =>
            {
                var script = new Matrix.Matrix();
                script.RaiseTick();
                GTA.World.CurrentDate = GTA.World.CurrentDate.AddDays(1);
                script.RaiseTick();
                // A stock of 100 drops to 90 after the day passes.
                Assert.Contains("STOCK=90", File.ReadAllLines(Path.Combine("scripts", "G&P", "G&P.ini")));
            });
            Assert.Equal(money + 4000, GTA.Game.Player.Money);
        }
    }
}
