// Stand-in for the engine's UI package: a Button that a player presses through Press, and an Image.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class Button : Behaviour
    {
        public bool interactable = true;
        public readonly ButtonClickedEvent onClick = new ButtonClickedEvent();

        /// <summary>Stand-in only: a press, which clicks only while interactable and active in the hierarchy.</summary>
        public void Press()
        {
            if (interactable && gameObject.activeInHierarchy) onClick.Invoke();
        }

        public class ButtonClickedEvent
        {
            readonly List<Action> _listeners = new List<Action>();

            public void AddListener(Action listener)
            {
                _listeners.Add(listener);
            }

            public void Invoke()
            {
                foreach (Action listener in _listeners.ToArray()) listener();
            }
        }
    }

    public class Image : Behaviour
    {
        public Color color;
    }
}
