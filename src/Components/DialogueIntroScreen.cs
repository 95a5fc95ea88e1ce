/*
 * Shows an intro card with the dialogue's title and subtitle before each scene, then enters the
 * scene partway through the animation. One reusable DOTween sequence fades the card in, slides the
 * two texts and calls TheScene.I.EnterScene at introDuration. For Ending scenes, the sequence
 * pauses with the card fully visible until a click or Space loads the main menu dialogue. The next
 * startup then skips the title parsing, resumes the sequence and enters at once. The first scene,
 * which has no previous snapshot, enters with no card at all.
 */
using System.Text.RegularExpressions;
using DG.OBSARIX.Data;
using DG.Tweening;
using TMPro;
using UnityEngine;

namespace DG.OBSARIX.Components
{
	[RequireComponent(typeof(CanvasGroup))]
    public class DialogueIntroScreen : MonoBehaviour
    {
        public TextMeshProUGUI txtTitle, txtSubtitle;

        bool _waitingForMouseClick;
        bool _straightEnterAtNextStartup;
        Sequence _showTween;
        /// <summary>
        /// Group 1 takes everything before the first hyphen and group 2 everything after it:
        /// "Chapter One - The Gate" gives "Chapter One" and "The Gate", while "Prologue" gives
        /// "Prologue" and an empty subtitle.
        /// </summary>
        readonly Regex _parseTitleRX = new Regex("([^-]*)-?(.*)?");

        #region Unity + Init

		void Awake( )
		{
			Notifier.OnSceneStartup += OnSceneStartupHandler;
        }

        void Start()
        {
            // With introDuration 2, the texts slide for 2.8 s and the scene is entered at 2 s;
            // fast debug mode scales these to 0.28 s and 0.2 s.
            float moveDuration = AppSettings.I.introDuration + 0.8f;
            float durationFactor = AppSettings.I.debug_fastIntroScreen ? 0.1f : 1;
            CanvasGroup cg = GetComponent<CanvasGroup>();
            // Unscaled time lets it run regardless of Time.timeScale, and disabling auto-kill
            // keeps it reusable through Restart and Play for every scene.
            _showTween = DOTween.Sequence().SetUpdate(true).SetAutoKill(false).Pause();
            _showTween.Append(cg.DOFade(0, 0.6f * durationFactor).From())
                                .Join(txtTitle.GetComponent<RectTransform>().DOAnchorPosX(-16, moveDuration * durationFactor).From())
                                .Join(txtSubtitle.GetComponent<RectTransform>().DOAnchorPosX(16, moveDuration * durationFactor).From())
                                .InsertCallback(AppSettings.I.introDuration * durationFactor, ()=> {
                                    TheScene.I.EnterScene();
                                    if (TheScene.currSceneSnapshot.sceneType == Enums.SceneType.Ending) {
                                        _showTween.Pause();
                                        cg.alpha = 1;
                                        _waitingForMouseClick = true;
                                    }
                                })
                                .Join(cg.DOFade(0, 0.8f * durationFactor))
                                .OnPlay(()=> gameObject.SetActive(true))
                                .OnComplete(()=> {
                                    gameObject.SetActive(false);
                                });
            // The card stays hidden until the sequence plays, because OnPlay reactivates it.
            gameObject.SetActive(false);
        }

        void Update()
        {
            if (!_waitingForMouseClick) return;

            if (Input.GetMouseButtonUp(0) || Input.GetKeyUp(KeyCode.Space)) {
                _waitingForMouseClick = false;
                // The flag makes the following startup skip the title card and enter the menu
                // scene directly.
                _straightEnterAtNextStartup = true;
                TheScene.I.LoadScene(TheScene.I.mainMenuSnapshot.dialogueReference.dialogueGuid);
            }
        }

		#endregion

		#region Callbacks

        void OnSceneStartupHandler( SceneSnapshot sceneSnapshot )
        {
            // An Ending card left by Back stops waiting for its click
            _waitingForMouseClick = false;
            if (_straightEnterAtNextStartup) {
                _straightEnterAtNextStartup = false;
                _showTween.Play();
                TheScene.I.EnterScene();
                return;
            }

            // Check dialogue
            string dialogueTitle = TheScene.currDialogue.title;
			Match match = _parseTitleRX.Match(dialogueTitle);
			txtTitle.text = match.Groups[1].Value.Trim();
            txtSubtitle.text = match.Groups[2].Value.Trim();
            if (TheScene.prevSceneSnapshot != null) {
                // Passing true replays from the start including any delay, so the card animates
                // again for each scene change.
                _showTween.Restart(true);
            } else {
                TheScene.I.EnterScene();
            }
        }

		#endregion
    }
}
