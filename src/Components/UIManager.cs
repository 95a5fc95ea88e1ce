/*
 * Activates each listed GameObject in Awake, so objects left inactive in the scene are switched on
 * when it loads.
 */
using TMPro;
using DG.DeAudio;
using UnityEngine;
using UnityEngine.UI;

namespace DG.OBSARIX.Components
{
	public class UIManager : MonoBehaviour
	{
        public GameObject[] activateTheseOnStartup;

		#region Unity + Init

		void Awake()
		{
            foreach (GameObject go in activateTheseOnStartup) go.SetActive(true);
		}

		#endregion
	}
}
