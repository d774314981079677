/*
 * Checks that RecentGames writes a game's last-played time to a file in a temporary APPDATA_PATH
 * and that a fresh instance reads it back.
 */
using System;
using System.IO;
using ValraRa.Extra;
using Xunit;

namespace ValraRa.Tests
{
    /// <summary>
    /// The recently played games are kept in a file under Program.APPDATA_PATH.
    /// </summary>
    [Collection("AppData")]
    public class RecentGamesTests
    {
        [Fact]
        public void SetDateIsReadBackFromTheFile()
        {
            string saved = Program.APPDATA_PATH;
            // Pointing the static path at a new temp directory keeps real data untouched; the
            // AppData collection stops this from running alongside other tests that swap the same
            // static.
            Program.APPDATA_PATH = Directory.CreateTempSubdirectory("ValraRa-recent").FullName;
            try
            {
                DateTime before = DateTime.Now;
                var recent = new RecentGames();
                recent.SetDate("Some game");
                recent.Games.Clear();

                DateTime date = new RecentGames().Games["Some game"];

                // Bounding the date by the clock before and after SetDate shows it recorded the
                // current time.
                Assert.InRange(date, before, DateTime.Now);
            }
            finally
            {
                Directory.Delete(Program.APPDATA_PATH, true);
                Program.APPDATA_PATH = saved;
            }
        }
    }
}
