/*
 * Controls the main menu overlay: a version label plus New and Continue buttons. The overlay fades
 * in when a Menu scene is entered and fades out when one is exited, using a single reversible
 * tween. Continue is enabled only when saved data exists. A click restarts the game or continues
 * from the save.
 */
using DG.OBSARIX.Data;
using DG.Outspoken;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DG.OBSARIX.Components
{
    [RequireComponent(typeof(CanvasGroup))]
    public class MainMenuScreen : MonoBehaviour
    {
        public Button btNew;
        public Button btContinue;
        public TextMeshProUGUI txtVersion;

        Tween _showTween;

        #region Unity + Init

        void Awake()
        {
            Notifier.OnSceneEnter += OnSceneEnterHandler;
            Notifier.OnSceneExit += OnSceneExitHandler;
        }

        void Start()
        {
            txtVersion.text = "v" + AppSettings.Version;

            SetButtons();

            // Fades the group from 0 to its current alpha over 1 s on unscaled time; playing
            // forward activates the object and rewinding fully backwards deactivates it.
            _showTween = GetComponent<CanvasGroup>().DOFade(0, 1).From()
                                    .SetUpdate(true)
                                    .SetEase(Ease.Linear).SetAutoKill(false).Pause()
                                    .OnRewind(()=> gameObject.SetActive(false))
                                    .OnPlay(()=> gameObject.SetActive(true));
            gameObject.SetActive(false);

            btNew.onClick.AddListener(()=> OnClick(btNew));
            btContinue.onClick.AddListener(()=> OnClick(btContinue));
        }

		#endregion

		#region Methods

        void SetButtons()
        {
            // The save check is repeated on each Menu enter, so a save made during play enables
            // Continue; without saved data, Continue is disabled and dimmed to 0.4 alpha.
            bool hasSaveData = OutspokenManager.HasSaveData();
            btContinue.interactable = hasSaveData;
            btContinue.GetComponent<CanvasGroup>().alpha = hasSaveData ? 1 : 0.4f;
        }

		#endregion

		#region Callbacks

		void OnSceneEnterHandler()
        {
            if (TheScene.currSceneSnapshot.sceneType == Enums.SceneType.Menu) {
                SetButtons();
                _showTween.PlayForward();
            }
        }

		void OnSceneExitHandler( SceneSnapshot sceneSnapshot )
		{
            if (sceneSnapshot.sceneType == Enums.SceneType.Menu) {
                _showTween.PlayBackwards();
            }
		}

		void OnClick( Button bt )
        {
            // Clicks are also ignored while the fade is still running in either direction.
            if (!TheApp.interactionEnabled || TheScene.state != Enums.SceneState.Playing || _showTween.IsPlaying()) return;

            Notifier.DispatchOnUIClick();

            if (bt == btNew) TheScene.I.Restart();
            else if (bt == btContinue) TheScene.I.ContinueFromSave();
        }
		#endregion
    }
}
