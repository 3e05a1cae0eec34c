/*
 * Launches the game twice into one fresh temporary data folder to check that the tutorial runs
 * only on a first launch. The first Host.Start shows the startup panel with the tutorial button
 * and label. Clicking the button and waiting leads to a playing board whose tutorial label carries
 * the localized match text. After quit, the second Start on the same folder must show the startup
 * panel without either tutorial control, so what the first run saved there decides the second
 * launch.
 */
using System;
using System.IO;
using Xunit;

// The engine stand-in is static, so the tests of this assembly run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class BootTests
{
    [Fact]
    public void FirstLaunchStartsTheTutorialAndTheSecondLaunchSkipsIt()
    {
        // A unique folder per run keeps saves from other runs out, and the finally block removes
        // it even when an assertion fails.
        string data = Path.Combine(Path.GetTempPath(), "game-boot-" + Guid.NewGuid().ToString("N"));
        try
        {
            Host host = new Host();
            host.Start(data);

            string startup = host.Run("show");
            Assert.Contains("panel PanelRightStartup", startup);
            Assert.Contains("sprite PanelRightStartup/SpriteTitle: title", startup);
            Assert.Contains("button PanelRightStartup/ButtonTutorialMessage", startup);
            Assert.Contains("text PanelRightStartup/LabelTutorialMessage: ", startup);

            Assert.Contains("clicked PanelRightStartup/ButtonTutorialMessage", host.Run("click ButtonTutorialMessage"));
            host.Run("wait 2");
            string board = host.Run("show");
            Assert.DoesNotContain("panel PanelRightStartup", board);
            Assert.Contains("board playing", board);
            Assert.Contains("tile Tile ", board);
            string match = Globals.textManager.GetText("tutorial match");
            Assert.NotEqual("", match);
            // The show output prints line breaks as a literal backslash-n, so the expected text is
            // escaped the same way before comparing.
            Assert.Contains("text Tutorial/GoTutorialMessage/LabelTutorialMessage: " + match.Replace("\r\n", "\\n"), board);
            host.Run("quit");

            // Reusing the same folder is what makes this a second launch.
            host.Start(data);
            string second = host.Run("show");
            Assert.Contains("panel PanelRightStartup", second);
            Assert.DoesNotContain("ButtonTutorialMessage", second);
            Assert.DoesNotContain("LabelTutorialMessage", second);
        }
        finally
        {
            if (Directory.Exists(data))
            {
                Directory.Delete(data, true);
            }
        }
    }
}
