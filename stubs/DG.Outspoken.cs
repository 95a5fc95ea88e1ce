// Replacement for the DG.Outspoken dialogue system, written from the game's calls: actors and
// dialogues read from the game's data asset (Resources/OutspokenData.json), a runner that raises
// each dialogue step, and the save file behind Continue.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace DG.Outspoken
{
    public enum ActorType
    {
        Female,
        Male
    }

    public enum DialogueNodeType
    {
        Text,
        Choices,
        Stop,
        Event
    }

    public enum DialogueNodeStepType
    {
        Enter,
        Think,
        StepIn,
        Exit
    }

    public class Actor
    {
        public string guid;
        public Color color;
        public ActorType type;

        public static Actor ByGuid(string guid)
        {
            return OutspokenData.I.actors.Find(a => a.guid == guid);
        }
    }

    public class DialogueNode
    {
        public string guid;
        public DialogueNodeType type;
        public string actorGuid;
        public List<string> texts = new List<string>();
        public string dataStr;
        /// <summary>The guids of the following nodes, one per choice.</summary>
        public List<string> next = new List<string>();

        public List<string> parsedTexts { get { return texts; } }
    }

    public class Dialogue
    {
        public string guid;
        public string title;
        public List<DialogueNode> nodes = new List<DialogueNode>();

        DialogueNode _currNode;

        public static Dialogue ByGuid(string guid)
        {
            return OutspokenData.I.dialogues.Find(d => d.guid == guid);
        }

        public void Start()
        {
            OutspokenNotifier.Dispatch(DialogueNodeStepType.Enter, this, null);
            StepInto(nodes[0]);
        }

        /// <summary>Follows the choiceIndex link of the current node, or exits where none follows.</summary>
        public void Next(int choiceIndex = 0)
        {
            string nextGuid = choiceIndex < _currNode.next.Count ? _currNode.next[choiceIndex] : null;
            DialogueNode node = nodes.Find(n => n.guid == nextGuid);
            if (node == null) OutspokenNotifier.Dispatch(DialogueNodeStepType.Exit, this, _currNode);
            else StepInto(node);
        }

        void StepInto(DialogueNode node)
        {
            _currNode = node;
            OutspokenNotifier.Dispatch(DialogueNodeStepType.StepIn, this, node);
            // An Event node does not wait for the player
            if (node.type == DialogueNodeType.Event) Next();
        }
    }

    public class DialogueReference
    {
        public string dialogueGuid;
    }

    public static class OutspokenNotifier
    {
        public static event Action<DialogueNodeStepType, Dialogue, DialogueNode> OnDialogueStep;

        internal static void Dispatch(DialogueNodeStepType stepType, Dialogue dialogue, DialogueNode node)
        {
            if (OnDialogueStep != null) OnDialogueStep(stepType, dialogue, node);
        }
    }

    public class OutspokenData : ScriptableObject
    {
        static OutspokenData _i;
        public static OutspokenData I { get { return _i ?? (_i = Resources.Load<OutspokenData>("OutspokenData")); } }

        public List<Actor> actors = new List<Actor>();
        public List<Dialogue> dialogues = new List<Dialogue>();
    }

    /// <summary>The save is one file in persistentDataPath.</summary>
    public static class OutspokenManager
    {
        static string SavePath { get { return Path.Combine(Application.persistentDataPath, "OutspokenSave.txt"); } }

        public static bool HasSaveData()
        {
            return File.Exists(SavePath);
        }

        public static void Save(string data)
        {
            File.WriteAllText(SavePath, data);
        }

        public static string LoadSaveData()
        {
            return File.ReadAllText(SavePath);
        }

        public static void DeleteSaveData()
        {
            File.Delete(SavePath);
        }
    }
}
