/*
 * Keeps one current scene, found by dialogue guid, and tracks the previous one. LoadScene runs the
 * steps in order: it marks the state Loading, raises the exit event for the outgoing snapshot,
 * swaps current and previous, finds the new snapshot and dialogue, applies the snapshot, saves
 * progress for dialogue scenes, then raises the startup event. EnterScene is a separate later call
 * that marks the state Playing and raises the enter event. Awake publishes the instance in I, and
 * Start opens the main menu.
 */
using System.Collections.Generic;
using DG.OBSARIX.Data;
using DG.OBSARIX.Enums;
using DG.Outspoken;
using UnityEngine;

namespace DG.OBSARIX
{
    /// <summary>
    /// Loads scenes by their dialogue guid: applies their snapshot and raises the scene events.
    /// </summary>
    public class TheScene : MonoBehaviour
    {
        public static TheScene I;
        public static SceneState state;
        public static SceneSnapshot currSceneSnapshot, prevSceneSnapshot;
        public static Dialogue currDialogue;

        public SceneSnapshot mainMenuSnapshot = new SceneSnapshot();
        public SceneSnapshot fallSnapshot = new SceneSnapshot();
        /// <summary>The first one is where a new game starts.</summary>
        public List<SceneSnapshot> sceneSnapshots = new List<SceneSnapshot>();

        #region Unity + Init

        void Awake()
        {
            I = this;
        }

        void Start()
        {
            LoadMainMenu();
        }

        #endregion

        #region Public Methods

        public void LoadScene(string dialogueGuid)
        {
            state = SceneState.Loading;
            if (currSceneSnapshot != null) Notifier.DispatchOnSceneExit(currSceneSnapshot);
            prevSceneSnapshot = currSceneSnapshot;
            // The menu snapshot is checked first, so a list entry that shares its guid is never
            // chosen. fallSnapshot sits in neither place, so no guid selects it here. A guid that
            // matches nothing leaves currSceneSnapshot null.
            currSceneSnapshot = mainMenuSnapshot.dialogueReference.dialogueGuid == dialogueGuid
                ? mainMenuSnapshot
                : sceneSnapshots.Find(s => s.dialogueReference.dialogueGuid == dialogueGuid);
            currDialogue = Dialogue.ByGuid(dialogueGuid);
            currSceneSnapshot.Load();
            // Only Dialogue scenes write the save, so Continue resumes at the last dialogue scene
            // loaded. The menu and ending never overwrite it.
            if (currSceneSnapshot.sceneType == SceneType.Dialogue) OutspokenManager.Save(dialogueGuid);
            Notifier.DispatchOnSceneStartup(currSceneSnapshot);
        }

        public void EnterScene()
        {
            state = SceneState.Playing;
            Notifier.DispatchOnSceneEnter();
        }

        public void LoadMainMenu()
        {
            LoadScene(mainMenuSnapshot.dialogueReference.dialogueGuid);
        }

        public void Restart()
        {
            OutspokenManager.DeleteSaveData();
            // The save is deleted before loading, and the first list entry is the new-game start.
            // In the example scene that is "bridge".
            LoadScene(sceneSnapshots[0].dialogueReference.dialogueGuid);
        }

        public void ContinueFromSave()
        {
            // This reads back the guid that LoadScene saved for the last dialogue scene.
            LoadScene(OutspokenManager.LoadSaveData());
        }

        #endregion
    }
}
