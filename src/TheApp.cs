using DG.OBSARIX.Data;
using DG.Outspoken;
using UnityEngine;

namespace DG.OBSARIX
{
    /// <summary>
    /// Loads the settings when the app starts.
    /// </summary>
    public class TheApp : MonoBehaviour
    {
        public static bool interactionEnabled = true;

        #region Unity + Init

        void Awake()
        {
            AppSettings.Init();
            if (AppSettings.I.debug_clearSavedDataOnStartup) OutspokenManager.DeleteSaveData();
        }

        #endregion
    }
}
