using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.OBSARIX.DialogueSystem
{
    /// <summary>
    /// A balloon that is also a button. While active, a click raises OnSelect with its index.
    /// </summary>
    [RequireComponent(typeof(Button))]
    public class Choice : Balloon
    {
        public event Action<int> OnSelect;

        [NonSerialized] public int index;
        [NonSerialized] public bool active;

        #region Unity & GUI

        void Start()
        {
            GetComponent<Button>().onClick.AddListener(OnClick);
        }

        #endregion

        #region Public Methods

        public new void Reset(Vector2 anchorPos, bool showPointer)
        {
            base.Reset(anchorPos, showPointer);
            active = true;
        }

        #endregion

        #region Callbacks

        void OnClick()
        {
            if (!active) return;

            if (OnSelect != null) OnSelect(index);
        }

        #endregion
    }
}
