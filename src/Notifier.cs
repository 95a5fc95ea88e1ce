/*
 * Static hub for scene and UI events: each Dispatch method raises its event only when the event
 * has subscribers, so dispatching with no listeners does nothing. DialogueManager listens to
 * OnSceneEnter to reset its view and start the scene's dialogue.
 */
using DG.OBSARIX.Data;

namespace DG.OBSARIX
{
	public static class Notifier
	{
		// ===================================================================================
		// EVENTS ------------------------------------------------------------------------------

        public static event System.Action<SceneSnapshot> OnSceneStartup;
        public static event System.Action OnSceneEnter;
		public static event System.Action<SceneSnapshot> OnSceneExit;
		public static event System.Action OnUIClick;

        // ===================================================================================
        // METHODS ---------------------------------------------------------------------------

        public static void DispatchOnSceneStartup(SceneSnapshot sceneSnapshot)
        {
            // The null check avoids invoking an event that has no subscribers.
            if (OnSceneStartup != null) OnSceneStartup(sceneSnapshot);
        }

        public static void DispatchOnSceneEnter()
        {
            if (OnSceneEnter != null) OnSceneEnter();
        }

		public static void DispatchOnSceneExit(SceneSnapshot sceneSnapshot)
		{
            if (OnSceneExit != null) OnSceneExit(sceneSnapshot);
		}

        public static void DispatchOnUIClick()
        {
            if (OnUIClick != null) OnUIClick();
        }
	}
}
