// Stand-in for the Arcweave Unity plug-in (AW): a Project asset (boards, elements, components,
// connections) loaded from Resources/Arcweave/Project.json, and a ProjectRunner that walks it as
// UIDialog calls it: play from the current element, follow a chosen connection, call back.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace AW
{
    [Serializable]
    public class Component
    {
        public string id = "";
        public string realName = "";
    }

    [Serializable]
    public class Connection
    {
        public string id = "";
        public string label = "";
        public string labelNoStyle = "";
        public string sourceElementId = "";
        public string targetElementId = "";
    }

    [Serializable]
    public class Element
    {
        public string id = "";
        public string title = "";
        public string titleNoStyle = "";
        public string content = "";
        public Component[] components = new Component[0];
        public List<Connection> outConnections = new List<Connection>();
        public string realName => titleNoStyle;
    }

    [Serializable]
    public class Board
    {
        public string id = "";
        public string realName = "";
        public string rootElementId = "";
        public Element[] elements = new Element[0];
        public Element GetElement(string elementId) => elements.FirstOrDefault(e => e.id == elementId);
    }

    public class Project : ScriptableObject
    {
        public string projectName = "";
        public int startingBoardIdx;
        public Board[] boards = new Board[0];

        public Element GetElement(string elementId) => boards.Select(b => b.GetElement(elementId)).FirstOrDefault(e => e != null);
    }

    /// <summary>Walks the project from the current element; each step calls the callback given to Play.</summary>
    public class ProjectRunner
    {
        readonly Project m_project;
        readonly MonoBehaviour m_owner;
        UnityAction<Element> m_callback;

        public ProjectRunner(Project project, MonoBehaviour owner) { m_project = project; m_owner = owner; }

        public Element CurrentElement { get; private set; }
        public Project Project => m_project;

        public void SetCurrentNode(Element element) => CurrentElement = element;

        public void Play(UnityAction<Element> onElementTriggered)
        {
            m_callback = onElementTriggered;
            if (CurrentElement != null) m_callback?.Invoke(CurrentElement);
        }

        public void ChooseTransition(int index)
        {
            if (CurrentElement == null || CurrentElement.outConnections == null || index < 0 || index >= CurrentElement.outConnections.Count) return;
            Element next = m_project.GetElement(CurrentElement.outConnections[index].targetElementId);
            if (next == null) return;
            CurrentElement = next;
            m_callback?.Invoke(next);
        }
    }
}
