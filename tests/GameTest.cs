using System.Linq;
using DG.OBSARIX;
using DG.OBSARIX.Enums;
using DG.Outspoken;
using Example;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The scene is built once for all tests, as the program builds it: the scene events are static
    /// and nothing unsubscribes.
    /// </summary>
    public class GameFixture
    {
        public static string startScreen;

        public GameFixture()
        {
            OutspokenManager.DeleteSaveData();
            Game.Build();
            Game.Run(3);
            startScreen = Game.Screen();
        }
    }

    [CollectionDefinition("game")]
    public class GameCollection : ICollectionFixture<GameFixture> { }

    /// <summary>Each test starts from the main menu, with the save deleted.</summary>
    public abstract class GameTest
    {
        protected GameTest()
        {
            Game.Run(3);
            OutspokenManager.DeleteSaveData();
            if (TheScene.currSceneSnapshot.sceneType == SceneType.Ending) Game.Command("click");
            else TheScene.I.LoadMainMenu();
            Game.Run(4);
        }

        /// <summary>Plays each command and the three seconds of frames after it, as the program does.</summary>
        protected static void Play(params string[] commands)
        {
            foreach (string command in commands) {
                Game.Command(command);
                Game.Run(3);
            }
        }

        /// <summary>From the menu to the last line before the Event node.</summary>
        protected static void PlayToLastLine()
        {
            Play("new", "click", "click", "click", "choice 0", "click", "click", "click");
        }

        /// <summary>The texts of the balloons shown, newest first.</summary>
        protected static string[] Texts()
        {
            return Game.Balloons().Select(b => b.txt.text).ToArray();
        }
    }
}
