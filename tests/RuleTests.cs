/*
 * Checks the edge rules behind the jobs: a title without a dash, a line that is only the fall tag,
 * choice layout, the click interval, the balloon hide limit, the pause after a choice, Continue
 * without a save and a scene without music. Tests that change shared data or settings restore them
 * in finally, since every test reuses the one built scene.
 */
using System.Linq;
using DG.OBSARIX;
using DG.OBSARIX.Data;
using DG.OBSARIX.Enums;
using DG.Outspoken;
using Example;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>The rules and branches the jobs rest on.</summary>
    [Collection("game")]
    public class RuleTests : GameTest
    {
        [Fact]
        public void IntroCard_TitleWithoutADashHasNoSubtitle()
        {
            Dialogue bridge = Dialogue.ByGuid("bridge");
            string title = bridge.title;
            // The shared dialogue is changed, so finally puts the title back for later tests.
            bridge.title = "Bridge";
            try {
                Game.Command("new");
                Game.Run(1);
                Assert.Equal("Bridge", Game.introScreen.txtTitle.text);
                Assert.Equal("", Game.introScreen.txtSubtitle.text);
            } finally {
                bridge.title = title;
            }
        }

        [Fact]
        public void Line_ThatIsExactlyTheFallTag_IsShownAsItIsWithoutTheFallLayout()
        {
            DialogueNode first = Dialogue.ByGuid("bridge").nodes[0];
            string text = first.texts[0];
            first.texts[0] = "[fall]";
            try {
                Play("new");
                Assert.Equal(new[] { "[fall]" }, Texts());
                // The male actor stays at (1, -1, 0): a line that is only the tag is not treated
                // as a fall.
                Assert.Equal(new Vector3(1, -1, 0), Game.male.transform.position);
            } finally {
                first.texts[0] = text;
            }
        }

        [Fact]
        public void Choices_AreStackedAroundTheAnchorAndSlideInFromTheLeft()
        {
            Play("new", "click", "click");
            Game.Command("click");
            // At 0.3 s the first choice is still sliding in from the left toward x = 40.
            Game.Run(0.3f);
            Assert.InRange(Game.Choices()[0].rt.anchoredPosition.x, 21, 39);
            Game.Run(1);
            // Settled, the two choices sit 23 above and below the anchor at x = 40.
            Assert.Equal(new[] { new Vector2(40, 23), new Vector2(40, -23) }, Game.Choices().Select(c => c.rt.anchoredPosition));
        }

        [Fact]
        public void Clicks_CloserThanTheMinimumInterval_AreIgnored()
        {
            Play("new");
            Game.Command("click");
            Game.Run(0.1f);
            // Sent 0.1 s after the first, this click is dropped, leaving only the opening line and
            // one more balloon.
            Game.Command("click");
            Game.Run(1);
            Assert.Equal(2, Texts().Length);
        }

        [Fact]
        public void Balloon_IsSwitchedOffOnlyAboveBalloonHideY()
        {
            Game.dialogueManager.balloonHideY = 80;
            try {
                Play("new", "click", "click");
                // Three balloons stand at 0, 80 and 160; only 160 is above the limit of 80, so the
                // one exactly at 80 stays on.
                Assert.Equal(new[] { 0f, 80f }, Game.Balloons().Select(b => b.rt.anchoredPosition.y));
            } finally {
                Game.dialogueManager.balloonHideY = 360;
            }
        }

        [Fact]
        public void Choice_WithPauseAfterChoiceOff_FollowsItsBranchAtOnce()
        {
            AppSettings.I.pauseAfterChoice = false;
            try {
                Play("new", "click", "click", "click", "choice 1");
                // The branch's first line follows the chosen one with no further click.
                Assert.Equal(new[] { "Hurry, the water is cold!", "I'll run for help." }, Texts().Take(2));
            } finally {
                AppSettings.I.pauseAfterChoice = true;
            }
        }

        [Fact]
        public void Continue_WithoutASave_IsGreyedOutAndDoesNothing()
        {
            Assert.False(Game.mainMenu.btContinue.interactable);
            Assert.Equal(0.4f, Game.mainMenu.btContinue.GetComponent<CanvasGroup>().alpha);
            Play("continue");
            // The menu stays current and the scene keeps playing.
            Assert.Same(TheScene.I.mainMenuSnapshot, TheScene.currSceneSnapshot);
            Assert.Equal(SceneState.Playing, TheScene.state);
        }

        [Fact]
        public void Scene_WithoutMusic_FadesTheMusicOut()
        {
            Play("new");
            TheScene.I.mainMenuSnapshot.musicType = MusicType.None;
            try {
                Game.Command("back");
                Game.Run(1);
                Assert.InRange(Game.Playing().Single(s => s.clip.name == "melancholic").volume, 0.1f, 0.6f);
                Game.Run(2);
                // Three seconds later the music has stopped and only the wind is left.
                Assert.Equal(new[] { "wind" }, Game.Playing().Select(s => s.clip.name));
            } finally {
                TheScene.I.mainMenuSnapshot.musicType = MusicType.Ambient;
            }
        }
    }
}
