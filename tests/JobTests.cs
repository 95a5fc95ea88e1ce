/*
 * Plays each job of the example game through Game's commands and simulated seconds, then checks
 * the screens, balloons, choices, actor positions and audio that result. All tests share the
 * "game" collection, so they reuse one built scene and run one after another, each starting from
 * the main menu with the save deleted. Fades are checked part way with loose bounds, then again
 * once settled. The last test instead runs the built program as a separate process to see how the
 * debug settings change its output.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using DG.OBSARIX;
using DG.OBSARIX.Components;
using DG.OBSARIX.DialogueSystem;
using DG.Outspoken;
using Example;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>One test a job, played as the player plays it.</summary>
    [Collection("game")]
    public class JobTests : GameTest
    {
        [Fact]
        public void Start_ShowsTheMenuWithVersionDisabledContinueAndMenuAudio()
        {
            // The fixture captured this screen after the first build, before any test wrote a
            // save.
            Assert.Contains("menu: v0.9.001, Continue disabled", GameFixture.startScreen);
            Assert.Contains("playing: wind", GameFixture.startScreen);
            Assert.Contains("playing: ambient", GameFixture.startScreen);
        }

        [Fact]
        public void NewGame_FadesTheMenuOutShowsTheIntroCardThenEntersTheScene()
        {
            Game.Command("new");
            // At 0.2 s the menu is fading out and the card fading in together; the bounds accept
            // any point part way through.
            Game.Run(0.2f);
            Assert.InRange(Game.mainMenu.GetComponent<CanvasGroup>().alpha, 0.7f, 0.9f);
            Assert.InRange(Game.introScreen.GetComponent<CanvasGroup>().alpha, 0.3f, 0.8f);
            // By 1.2 s the menu is off and the card shows title and subtitle, with no line shown
            // yet.
            Game.Run(1);
            Assert.False(Game.mainMenu.gameObject.activeSelf);
            Assert.Equal("The Bridge", Game.introScreen.txtTitle.text);
            Assert.Equal("Winter morning", Game.introScreen.txtSubtitle.text);
            Assert.Empty(Texts());
            // By 2.2 s the dialogue runs with its first line and the female actor in her layout
            // position.
            Game.Run(1);
            Assert.True(Game.gameplayMenu.gameObject.activeSelf);
            Assert.Equal(new[] { "The ice sings under our feet." }, Texts());
            Assert.Equal(new Vector3(-3, -1, 0), Game.female.transform.position);
            // The card goes off only a second later, so it fades over the running dialogue.
            Game.Run(1);
            Assert.False(Game.introScreen.gameObject.activeSelf);
        }

        [Fact]
        public void Click_ShowsTheNextLineInANewBalloonAndPushesTheOlderUp()
        {
            Play("new");
            Game.Command("click");
            // 0.3 s after the click the new balloon is still fading in and the older one is
            // rising, short of 80.
            Game.Run(0.3f);
            Balloon[] balloons = Game.Balloons().ToArray();
            Assert.InRange(balloons[0].cg.alpha, 0.1f, 0.9f);
            Assert.InRange(balloons[1].rt.anchoredPosition.y, 1, 79);
            Game.Run(1);
            Assert.Equal("Stay close to the rail.", balloons[0].txt.text);
            Assert.Equal(Game.dialogueManager.maleTxtColor, balloons[0].txt.color);
            Assert.Equal(Actor.ByGuid("tomas").color, balloons[0].bg.color);
            Assert.Equal(80, balloons[1].rt.anchoredPosition.y);
        }

        [Fact]
        public void FallLine_ShowsWithoutTheTagAndAppliesTheFallLayout()
        {
            Play("new", "click", "click");
            // The tag is stripped from the shown line and the male actor takes the fall layout.
            Assert.Equal("Careful, the planks are rotten...", Texts()[0]);
            Assert.Equal(new Vector3(1, -4, 0), Game.male.transform.position);
        }

        [Fact]
        public void Choice_ShowsAsABalloonAndTheNextClickFollowsItsBranch()
        {
            Play("new", "click", "click", "click");
            Assert.Equal(new[] { 0, 1 }, Game.Choices().Select(c => c.index));
            Game.Command("choice 1");
            // The other choice, still fading out, can no longer be picked
            Game.dialogueManager.GetComponentsInChildren<Choice>()[0].GetComponent<Button>().Press();
            // Once faded, both choices are gone and the picked text is the newest line; the next
            // click continues branch 1.
            Game.Run(3);
            Assert.Empty(Game.Choices());
            Assert.Equal("I'll run for help.", Texts()[0]);
            Play("click");
            Assert.Equal("Hurry, the water is cold!", Texts()[0]);
        }

        [Fact]
        public void Stop_FadesOutAndFreesEveryBalloon()
        {
            Play("new", "click", "click", "click", "choice 0", "click");
            Game.Command("click");
            // Every balloon fades out together, and a second later none is left.
            Game.Run(0.4f);
            Assert.All(Game.Balloons(), b => Assert.InRange(b.cg.alpha, 0.1f, 0.9f));
            Game.Run(1);
            Assert.Empty(Texts());
        }

        [Fact]
        public void EventNode_LoadsTheNamedSceneWithItsLayoutMusicAndWind()
        {
            PlayToLastLine();
            Game.Command("click");
            // One second after the Event node the old music fades out as the new scene's music
            // fades in.
            Game.Run(1);
            AudioSource melancholic = Game.Playing().Single(s => s.clip.name == "melancholic");
            Assert.InRange(melancholic.volume, 0.1f, 0.6f);
            Assert.InRange(Game.Playing().Single(s => s.clip.name == "chamber").volume, 0.1f, 0.59f);
            // By three seconds the second snapshot is current and only its music plays, at 0.6;
            // the wind has stopped.
            Game.Run(2);
            Assert.Same(TheScene.I.sceneSnapshots[1], TheScene.currSceneSnapshot);
            Assert.False(Game.male.gameObject.activeSelf);
            Assert.Equal(new[] { "chamber 0.6" }, Game.Playing().Select(s => s.clip.name + " " + s.volume));
        }

        [Fact]
        public void Ending_KeepsTheIntroCardUntilAClickThenReturnsToTheMenu()
        {
            PlayToLastLine();
            Play("click");
            // The card reads The End at full alpha and stays until clicked.
            Game.Run(5);
            Assert.Equal("The End", Game.introScreen.txtTitle.text);
            Assert.Equal(1, Game.introScreen.GetComponent<CanvasGroup>().alpha);
            Assert.True(Game.introScreen.gameObject.activeSelf);
            Play("click");
            Assert.Same(TheScene.I.mainMenuSnapshot, TheScene.currSceneSnapshot);
            Assert.True(Game.mainMenu.gameObject.activeSelf);
            Assert.False(Game.introScreen.gameObject.activeSelf);
            // Leaving the card by Back: a click on the next intro card does not reload the menu
            PlayToLastLine();
            Play("click", "back");
            Game.Run(1);
            Game.Command("new");
            Game.Run(1);
            Assert.True(Game.introScreen.gameObject.activeSelf);
            Play("click");
            Assert.Same(TheScene.I.sceneSnapshots[0], TheScene.currSceneSnapshot);
        }

        [Fact]
        public void Back_ReturnsToTheMainMenu()
        {
            Assert.False(Game.gameplayMenu.gameObject.activeSelf);
            Play("new");
            // 2.3 s after Back the menu is still fading in, so this New Game is refused.
            Game.Command("back");
            Game.Run(2.3f);
            // The menu refuses clicks while it fades in
            Game.Command("new");
            Game.Run(1);
            Assert.Same(TheScene.I.mainMenuSnapshot, TheScene.currSceneSnapshot);
            Assert.Equal(1, Game.mainMenu.GetComponent<CanvasGroup>().alpha);
            Assert.False(Game.gameplayMenu.gameObject.activeSelf);
        }

        [Fact]
        public void Continue_IsEnabledOnceADialogueSceneWasReachedAndLoadsItAgain()
        {
            // Reaching the dialogue and leaving by Back enables Continue, which reloads that scene
            // from its first line.
            Play("new", "click", "back");
            Game.Run(1);
            Assert.True(Game.mainMenu.btContinue.interactable);
            Assert.Equal(1, Game.mainMenu.btContinue.GetComponent<CanvasGroup>().alpha);
            Play("continue");
            Assert.Same(TheScene.I.sceneSnapshots[0], TheScene.currSceneSnapshot);
            Assert.Equal(new[] { "The ice sings under our feet." }, Texts());
        }

        [Fact]
        public void UIManager_SwitchesOnItsScreensWhenTheSceneStarts()
        {
            var root = new GameObject("Root");
            root.SetActive(false);
            var screen = new GameObject("Screen");
            screen.transform.SetParent(root.transform);
            screen.SetActive(false);
            root.AddComponent<UIManager>().activateTheseOnStartup = new[] { screen };
            // No frame is run, so the screen must be switched on during the manager's Awake when
            // the root activates.
            root.SetActive(true);
            Assert.True(screen.activeInHierarchy);
        }

        [Fact]
        public void DebugSettings_ShortenTheIntroAndClearTheSaveOnStartup()
        {
            string dir = Directory.CreateTempSubdirectory().FullName;
            // The program folder is copied, any save in it too since persistentDataPath is that
            // folder; Resources gets only OutspokenData.json and the settings.
            foreach (string file in Directory.GetFiles(AppContext.BaseDirectory)) File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
            Directory.CreateDirectory(Path.Combine(dir, "Resources"));
            File.Copy(Path.Combine(AppContext.BaseDirectory, "Resources", "OutspokenData.json"), Path.Combine(dir, "Resources", "OutspokenData.json"));
            string settings = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "-OBSARIXSettings.json"));
            // Three keys open the settings object: a 20 s intro, the fast intro option and
            // clearing the save on startup.
            settings = settings.Replace("{\n", "{ \"introDuration\": 20, \"debugOption_fastIntroScreen\": true, \"debugOption_clearSavedDataOnStartup\": true,\n");

            // Without debugMode the options do nothing and the intro card still shows after New
            // Game.
            string normal = RunGame(dir, settings);
            Assert.Contains("intro card", normal.Substring(normal.IndexOf("-- new")));
            // With debugMode the save is cleared and the fast intro reaches the first line within
            // the seconds run after new.
            string debug = RunGame(dir, settings.Replace("{ ", "{ \"debugMode\": true, "));
            Assert.Contains("Continue disabled", debug);
            Assert.Contains("balloon: \"The ice sings", debug);
            Directory.Delete(dir, true);
        }

        static string RunGame(string dir, string settings)
        {
            File.WriteAllText(Path.Combine(dir, "Resources", "-OBSARIXSettings.json"), settings);
            var info = new ProcessStartInfo("dotnet", "Example.dll") { WorkingDirectory = dir, RedirectStandardInput = true, RedirectStandardOutput = true };
            using Process game = Process.Start(info);
            game.StandardInput.Write("new\n");
            game.StandardInput.Close();
            // Closing stdin ends the input; reading the output before waiting keeps a full pipe
            // from blocking the game.
            string output = game.StandardOutput.ReadToEnd();
            game.WaitForExit();
            return output;
        }
    }
}
