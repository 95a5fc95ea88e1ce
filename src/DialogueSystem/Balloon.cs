/*
 * A speech balloon in the dialogue UI: on Awake it caches its RectTransform, CanvasGroup and
 * starting height and builds one reusable tween that slides its pointer out of view or back.
 * DialogueManager places it through Reset and targetPosY and fills it with SetText.
 */
using System;
using DG.OBSARIX.Enums;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DG.OBSARIX.DialogueSystem
{
    [RequireComponent(typeof(CanvasGroup))]
    public class Balloon : MonoBehaviour
    {
        public Image bg;
        public Image pointer;
        public TextMeshProUGUI txt;

        [NonSerialized] public RectTransform rt;
        [NonSerialized] public CanvasGroup cg;
        [NonSerialized] public float defHeight;
        [NonSerialized] public float targetPosY;

        Tween _hidePointerTween;

        #region Unity & GUI

        void Awake()
        {
            rt = GetComponent<RectTransform>();
            cg = GetComponent<CanvasGroup>();
            // DialogueManager pushes a visible balloon up by this height each time a new one
            // appears.
            defHeight = rt.sizeDelta.y;
            RectTransform pRt = pointer.GetComponent<RectTransform>();
            // Runs from the pointer's position at Awake to one pointer-width left of it; kept
            // alive and paused so it can be played forward or back many times.
            _hidePointerTween = pRt.DOAnchorPosX(pRt.anchoredPosition.x - pRt.sizeDelta.x, 0.3f)
                .SetAutoKill(false).Pause();
        }

        #endregion

        #region Public Methods

        public void Reset(Vector2 anchorPos, bool showPointer)
        {
            rt.anchoredPosition = anchorPos;
            cg.alpha = 1;
            targetPosY = anchorPos.y;
            // Without animation, Complete jumps the pointer to its hidden end and Rewind to its
            // shown start.
            if (showPointer) ShowPointer(false);
            else HidePointer(false);
        }

        public void SetText(string text, Color color)
        {
            txt.color = color;
            txt.text = text;
        }

        public void HidePointer(bool animate = true)
        {
            if (animate) _hidePointerTween.PlayForward();
            else _hidePointerTween.Complete();
        }

        public void ShowPointer(bool animate = true)
        {
            if (animate) _hidePointerTween.PlayBackwards();
            else _hidePointerTween.Rewind();
        }

        #endregion
    }
}
