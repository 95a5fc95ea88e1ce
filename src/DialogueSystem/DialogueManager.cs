/*
 * Shows a dialogue as stacked speech balloons and choice buttons, driven by dialogue step events.
 * On scene enter it resets its pooled balloons and choices and, for dialogue scenes, starts the
 * scene's dialogue; each later step runs EnterText, EnterChoice or EnterPause, which animate
 * pooled objects with DOTween tweens grouped by id. Clicks handled in Update, or a choice's
 * OnSelect, advance the dialogue, with a frame and time gate so one click cannot advance twice.
 * Balloons and choices are reused from pools and only instantiated when every pooled one is
 * active.
 */
using System.Collections.Generic;
using DG.DeAudio;
using DG.DeExtensions;
using DG.OBSARIX.Data;
using DG.OBSARIX.Enums;
using DG.Outspoken;
using DG.Tweening;
using UnityEngine;

namespace DG.OBSARIX.DialogueSystem
{
    public class DialogueManager : MonoBehaviour
    {
        /// <summary>
        /// Update accepts clicks only in Text and Pause; in Choice the dialogue advances through a
        /// choice's OnSelect instead.
        /// </summary>
        enum DMState
        {
            Unset,
            Text,
            Choice,
            Pause
        }

        public Color femaleTxtColor;
        public Color maleTxtColor;
        public Balloon balloonPrefab;
        public Choice choicePrefab;
        public float minClickInterval = 0.3f;
        public int balloonHideY = 360;
        /// <summary>
        /// Start fills each pool up to these counts, the prefab itself included; more are
        /// instantiated on demand.
        /// </summary>
        public int totPrecachedBalloons = 6;
        public int totPrecachedChoices = 5;

        DMState _state;
        DialogueNode _currNode;
        Vector2 _mainBalloonAnchorPos;
        Vector2 _mainChoiceAnchorPos;
        Vector2 _mainPointerAnchorPos;
        /// <summary>
        /// Index of a picked choice waiting to be passed to Next by the next click; -1 means none.
        /// </summary>
        int _lastChoiceIndex;
        /// <summary>
        /// Frame and real time of the last accepted click, shared by Update and
        /// OnChoiceSelectHandler to reject a second click in the same frame or within
        /// minClickInterval seconds.
        /// </summary>
        int _lastClickFrame;
        float _lastClickTime;
        readonly List<Balloon> _balloonPool = new List<Balloon>();
        readonly List<Choice> _choicePool = new List<Choice>();

        #region Unity & GUI

        void Awake()
        {
            // Subscribed in Awake, before Start switches this object off, so scene-enter events
            // still reach it and can re-enable it.
            Notifier.OnSceneEnter += OnSceneEnterHandler;

            // Events
            OutspokenNotifier.OnDialogueStep += DialogueStep;
        }

        void Start()
        {
            // We start with the first balloon prefab already in pool,
            // but also its not used directly, so reset it
            _mainBalloonAnchorPos = balloonPrefab.rt.anchoredPosition;
            // Like the line above, this reads rt set in the prefab's own Awake; these saved
            // anchors are where every spawned balloon, choice and pointer is reset to.
            _mainChoiceAnchorPos = choicePrefab.rt.anchoredPosition;
            _mainPointerAnchorPos = balloonPrefab.pointer.GetComponent<RectTransform>().anchoredPosition;
			balloonPrefab.gameObject.SetActive(false);
            choicePrefab.gameObject.SetActive(false);

            _balloonPool.Add(balloonPrefab);
            _choicePool.Add(choicePrefab);

            choicePrefab.OnSelect += OnChoiceSelectHandler;

            // Precache objects
            while (_balloonPool.Count < totPrecachedBalloons) {
                // Clones are copied from the prefab after it was deactivated, so they start
                // inactive and their Awake only runs once SpawnBalloon first activates them.
                GameObject go = Instantiate(balloonPrefab.gameObject);
                go.transform.SetParent(transform, false);
                go.SetActive(false);
                _balloonPool.Add(go.GetComponent<Balloon>());
            }

            while (_choicePool.Count < totPrecachedChoices) {
                GameObject go = Instantiate(choicePrefab.gameObject);
                go.transform.SetParent(transform, false);
                Choice choice = go.GetComponent<Choice>();
                go.SetActive(false);
                choice.OnSelect += OnChoiceSelectHandler;
                _choicePool.Add(choice);
            }

            // Set as disabled until we actually need it
            gameObject.SetActive(false);
        }

        void Update()
        {
            // realtimeSinceStartup ignores Time.timeScale. Example with minClickInterval 0.3:
            // after a click at 10.0s, clicks are ignored until 10.3s.
            if (_lastClickFrame == Time.frameCount
                || (Time.realtimeSinceStartup - _lastClickTime < minClickInterval)
                || !TheApp.interactionEnabled
                || TheScene.state != SceneState.Playing
                || (_state != DMState.Text && _state != DMState.Pause)
            ) return;

            if (Input.GetMouseButtonUp(0) || Input.GetKeyUp(KeyCode.Space)) {
                _lastClickFrame = Time.frameCount;
                _lastClickTime = Time.realtimeSinceStartup;
                // Set only when a choice was picked with pauseAfterChoice on; this click then
                // carries the picked index to Next.
                if (_lastChoiceIndex > -1) {
                    TheScene.currDialogue.Next(_lastChoiceIndex);
                    _lastChoiceIndex = -1;
                } else {
                    TheScene.currDialogue.Next();
                }
            }
        }

        #endregion

        #region Private Methods

        void DialogueStep(DialogueNodeStepType stepType, Dialogue dialogue, DialogueNode node)
        {
            switch (stepType) {
            case DialogueNodeStepType.Exit: // Dialogue completed
                _currNode = null;
                // For an Event node, dataStr names the scene to load when the dialogue exits.
                if (node.type == DialogueNodeType.Event) TheScene.I.LoadScene(node.dataStr);
                break;
            case DialogueNodeStepType.Enter: // Dialogue started, and/or back from choice
            case DialogueNodeStepType.Think: // Prepare next node
                break;
            default: // Node step in
                // A node of any other type still becomes the current node but shows nothing.
                switch (node.type) {
                case DialogueNodeType.Text:
                    EnterText(node.parsedTexts[0], Actor.ByGuid(node.actorGuid));
                    break;
                case DialogueNodeType.Choices:
                    EnterChoice(node);
                    break;
                case DialogueNodeType.Stop:
                    EnterPause();
                    break;
                }
                _currNode = node;
                break;
            }
        }

        void EnterText(string text, Actor actor)
        {
            _state = DMState.Text;

            // Check for falling snapshot
            if (text.Length > 6 && text.Substring(text.Length - 6).ToLower() == "[fall]") {
                // The marker check ignores case and needs text longer than six characters:
                // "Help![FALL]" shows "Help!" after loading the fall snapshot, while text that is
                // only "[fall]" is shown unchanged.
                text = text.Substring(0, text.Length - 6).Trim();
                TheScene.I.fallSnapshot.Load();
            }

            // Fade out existing balloons already visible on screen
            foreach (var b in _balloonPool) {
                // Runs before SpawnBalloon, so the new balloon is not pushed. Each visible balloon
                // moves up by defHeight from its previous target, not its current position, so
                // interrupted moves still stack; it is switched off only once above balloonHideY.
                // Example: defHeight 100 from y 0 with balloonHideY 360 is hidden after the fourth
                // push, at 400.
                if (!b.gameObject.activeSelf) continue;
                b.HidePointer();
                Balloon outgoingBalloon = b;
                // Killing earlier move tweens first keeps two push tweens from fighting over the
                // same position.
                outgoingBalloon.rt.DOKill();
                outgoingBalloon.targetPosY += outgoingBalloon.defHeight;
                outgoingBalloon.rt.DOAnchorPosY(outgoingBalloon.targetPosY, 0.9f).SetId(Tweens.balloons).SetEase(Ease.OutCubic)
                    .OnComplete(() => {
                        if (outgoingBalloon.rt.anchoredPosition.y > balloonHideY) outgoingBalloon.gameObject.SetActive(false);
                    });
            }
            // Show new balloon
            Balloon balloon = SpawnBalloon();
            balloon.pointer.color = actor.color;
            balloon.bg.color = actor.color;
            balloon.SetText(text, actor.type == ActorType.Female ? femaleTxtColor : maleTxtColor);
            // From() fades the new balloon in from alpha 0 to the alpha of 1 set by Reset.
            balloon.cg.DOFade(0, 0.9f).From().SetId(Tweens.balloons);
        }

        void EnterChoice(DialogueNode node)
        {
            _state = DMState.Choice;
            HideChoices(0.9f);

            // Show new choices
            Actor actor = Actor.ByGuid(node.actorGuid);
            // The count comes from texts while the shown strings come from parsedTexts, so
            // parsedTexts needs at least as many entries.
            int totChoices = node.texts.Count;
            // Stacks choices with 6 px gaps, centred on y 0. Example: 3 choices of height 40 give
            // a total of 132, a first y of 46, then 0 and -46; the int cast truncates odd halves.
            float totChoicesHeight = totChoices * choicePrefab.defHeight + 6 * (totChoices - 1);
            int yPos = (int)(totChoicesHeight * 0.5f - choicePrefab.defHeight * 0.5f);
            for (int i = 0; i < totChoices; ++i) {
                var choice = SpawnChoice(i);
                choice.rt.SetAnchoredPosY(yPos - (choicePrefab.defHeight + 6) * i);
                choice.pointer.color = actor.color;
                choice.bg.color = actor.color;
                choice.SetText(node.parsedTexts[i], actor.type == ActorType.Female ? femaleTxtColor : maleTxtColor);
                Sequence sq = DOTween.Sequence().SetId(Tweens.choices);
                // Each choice starts 0.1s after the one before, fading in while sliding 20 px from
                // the left into place.
                sq.Insert(0.1f * i, choice.cg.DOFade(0, 0.6f).From().SetEase(Ease.InSine))
                    .Join(choice.rt.DOAnchorPosX(-20, 0.7f).From(true));
            }
        }

        void EnterPause()
        {
            _state = DMState.Pause;

            // Fade out existing balloons already visible on screen
            foreach (var b in _balloonPool) {
                // Unlike EnterText, a pause fades balloons out where they are instead of pushing
                // them up, then switches each one off.
                if (!b.gameObject.activeSelf) continue;
                Balloon outgoingBalloon = b;
                // Killing the alpha tweens first stops an unfinished fade-in from overriding this
                // fade-out.
                outgoingBalloon.cg.DOKill();
                outgoingBalloon.cg.DOFade(0, 0.8f).SetId(Tweens.balloons).SetEase(Ease.Linear).OnComplete(() => {
                    outgoingBalloon.gameObject.SetActive(false);
                });
            }
        }

        // Returns the best inactive Balloon, spawning new Balloon if needed
        Balloon SpawnBalloon()
        {
            Balloon bln = null;
            foreach (var b in _balloonPool) {
                // Takes the first inactive balloon in pool order.
                if (b.gameObject.activeSelf) continue;
                b.gameObject.SetActive(true);
                bln = b;
                break;
            }
            if (bln == null) {
                // The clone's Awake takes its pointer's place as the shown one, so the in-use
                // prefab's pointer, hidden or moving, is put back there while it is copied.
                RectTransform pointerRt = balloonPrefab.pointer.GetComponent<RectTransform>();
                Vector2 pointerPos = pointerRt.anchoredPosition;
                pointerRt.anchoredPosition = _mainPointerAnchorPos;
                GameObject go = Instantiate(balloonPrefab.gameObject);
                pointerRt.anchoredPosition = pointerPos;
                go.transform.SetParent(transform, false);
                bln = go.GetComponent<Balloon>();
                go.SetActive(true);
                _balloonPool.Add(bln);
            }
            // Completes and kills any tweens left on the reused balloon so they cannot move or
            // fade it after Reset.
            DOTween.Kill(bln.rt, true);
            DOTween.Kill(bln.cg, true);

            bln.Reset(_mainBalloonAnchorPos, true);
            // The first sibling is drawn first, so the new balloon sits beneath the outgoing ones.
            bln.rt.SetAsFirstSibling();

            return bln;
        }

        // Returns the best inactive Choice, spawning new Choice if needed
        Choice SpawnChoice(int choiceIndex)
        {
            Choice choice = null;
            foreach (var c in _choicePool) {
                if (c.gameObject.activeSelf) continue;
                c.gameObject.SetActive(true);
                choice = c;
                break;
            }
            if (choice == null) {
                GameObject go = Instantiate(choicePrefab.gameObject);
                go.transform.SetParent(transform, false);
                choice = go.GetComponent<Choice>();
                go.SetActive(true);
                _choicePool.Add(choice);
                choice.OnSelect += OnChoiceSelectHandler;
            }

            choice.Reset(_mainChoiceAnchorPos, true);
            choice.index = choiceIndex;

            // Drawn last, so each later choice sits on top of earlier ones.
            choice.rt.SetAsLastSibling();

            return choice;
        }

        void HideChoices(float duration, int hideThisLater = -1)
        {
            foreach (var c in _choicePool) {
                if (!c.gameObject.activeSelf) continue;

                Choice outgoingChoice = c;
                // Worked out before index is cleared below; the default of -1 never matches
                // because only non-negative indexes count.
                bool isHideLaterChoice = outgoingChoice.index >= 0 && outgoingChoice.index == hideThisLater;
                outgoingChoice.active = false;
                outgoingChoice.index = -1;
                // The picked choice lingers 1.3 times longer with an ease-in: at a duration of 0.9
                // it takes 1.17s while the others take 0.9s.
                Tween t = outgoingChoice.cg.DOFade(0, isHideLaterChoice ? duration * 1.3f : duration).SetId(Tweens.choices).SetEase(Ease.Linear).OnComplete(
                        () => { outgoingChoice.gameObject.SetActive(false); }
                    );
                if (isHideLaterChoice) {
                    t.SetEase(Ease.InQuad);
                }
            }
        }

        #endregion

        #region Event Handlers

        void OnSceneEnterHandler()
        {
            // Killing with completion runs pending OnComplete callbacks, then every pooled object
            // is switched off and the state is reset.
            DOTween.Kill(Tweens.balloons, true);
            DOTween.Kill(Tweens.choices, true);
            foreach (var b in _balloonPool) b.gameObject.SetActive(false);
            foreach (var c in _choicePool) c.gameObject.SetActive(false);
            _state = DMState.Unset;
            _currNode = null;
            _lastChoiceIndex = -1;
            // Only dialogue scenes keep the manager active and start the scene's dialogue; in
            // other scenes it stays disabled, so Update does not run.
            if (TheScene.currSceneSnapshot.sceneType != SceneType.Dialogue) {
                gameObject.SetActive(false);
            } else {
                gameObject.SetActive(true);
                TheScene.currDialogue.Start();
            }
        }

        void OnChoiceSelectHandler(int choiceIndex)
        {
            // Counts as a click, so the same mouse release cannot also advance the dialogue in
            // Update.
            _lastClickFrame = Time.frameCount;
            _lastClickTime = Time.realtimeSinceStartup;
            _lastChoiceIndex = choiceIndex;
            HideChoices(0.9f, choiceIndex);
            // Repeats the picked text as a balloon spoken by the node's actor; EnterText also sets
            // the state to Text so Update accepts the next click.
            EnterText(_currNode.parsedTexts[choiceIndex], Actor.ByGuid(_currNode.actorGuid));
            // With pauseAfterChoice on, the index is kept and handed to Next by the next click in
            // Update.
            if (!AppSettings.I.pauseAfterChoice) {
                _lastChoiceIndex = -1;
                TheScene.currDialogue.Next(choiceIndex);
            }
        }

        #endregion
    }
}
