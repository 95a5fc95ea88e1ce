/*
 * Shows a Back button during every scene except the Menu scene, and loads the main menu when it is
 * clicked.
 */
using DG.OBSARIX.Components;
using UnityEngine;
using UnityEngine.UI;

namespace DG.OBSARIX.Components
{
    public class GameplayMenu : MonoBehaviour
    {
        public Button btBack;

        #region Unity + Init

		void Awake()
		{
            Notifier.OnSceneEnter += OnSceneEnterHandler;
		}

		void Start()
		{
            gameObject.SetActive(false);
            btBack.onClick.AddListener(()=> OnClickHandler(btBack));
		}

        #endregion

        #region Callbacks

        void OnSceneEnterHandler()
        {
            gameObject.SetActive(TheScene.currSceneSnapshot.sceneType != Enums.SceneType.Menu);
        }

		void OnClickHandler( Button bt )
		{
            // Clicks made while interaction is off or the scene isn't in the Playing state are
            // dropped, with no click sound.
            if (!TheApp.interactionEnabled || TheScene.state != Enums.SceneState.Playing) return;

            Notifier.DispatchOnUIClick();
            if (bt == btBack) TheScene.I.LoadMainMenu();
        }

		#endregion
    }
}
