/*
 * Holds project settings in a ScriptableObject asset loaded from Resources under ResourceId into
 * the static I. Other classes read I, so Init must run before them. The fields cover confirmation
 * prompts, intro timing, music, wind and click clip data, and debug switches.
 */
using DG.DeAudio;
using UnityEngine;

namespace DG.OBSARIX.Data
{
    public class AppSettings : ScriptableObject
    {
        public const string Version = "0.9.001";
        public const string ResourceId = "-OBSARIXSettings";

        #region Static Stuff
        public static AppSettings I;
        static bool _initialized;

        public static void Init()
        {
            if (_initialized) return;

            _initialized = true;
            I = Resources.Load<AppSettings>(ResourceId);
            if (I == null) Debug.LogError("AppSettings couldn't be found!");
        }
        #endregion

        public bool confirmSaveSnapshot = true;
        public bool confirmLoadSnapshot = true;
        public bool confirmDeleteSnapshot = true;
        public bool pauseAfterChoice = true;
        public float introDuration = 2;
        public bool startMusicAtRandomPoint;
        /// <summary>
        /// Each clip data is created with its audio group: the music tracks use Music, the click
        /// uses UI and the wind uses DeAudioGeneral.
        /// </summary>
        public DeAudioClipData ambientMusic = new DeAudioClipData(DeAudioGroupId.Music);
        public DeAudioClipData melancholicMusic = new DeAudioClipData(DeAudioGroupId.Music);
        public DeAudioClipData chamberMusic = new DeAudioClipData(DeAudioGroupId.Music);
        public DeAudioClipData uiClick = new DeAudioClipData(DeAudioGroupId.UI);
        public DeAudioClipData wind = new DeAudioClipData(DeAudioGroupId.DeAudioGeneral);
        public bool debugMode;
        public bool debugOption_fastIntroScreen, debugOption_clearSavedDataOnStartup;

        /// <summary>
        /// Each debug option counts only when debugMode is also on, so turning off debugMode
        /// disables all of them together.
        /// </summary>
        public bool debug_fastIntroScreen { get { return debugMode && debugOption_fastIntroScreen; } }
        public bool debug_clearSavedDataOnStartup { get { return debugMode && debugOption_clearSavedDataOnStartup; } }
    }
}
