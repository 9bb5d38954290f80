// Stand-in for the RuntimeGizmos plug-in (the selection and move tool of a camera) and its
// CommandUndoRedo history, written from the project's callers. Selecting a target calls its
// ModelController.select() and raises OnAddedTarget; clearing unselects; the Delete key deletes the
// selection (raises OnDeleted and parks each model with ModelController.deleteModel);
// setCreationHistory records created objects so UndoRedoManager can take them away and back.
// Drawing and dragging of handles are not rebuilt.
using System;
using System.Collections.Generic;
using System.Linq;
using CommandUndoRedo;
using UnityEngine;
using UnityEngine.EventSystems;

namespace RuntimeGizmos
{
    public enum TransformType { Move, Rotate, Scale, All }

    public class TransformGizmo : MonoBehaviour
    {
        public bool isEnabled = true;
        public bool isSnappingLocked;
        public bool isAdding;
        public bool isGizmoUsed;
        public float moveSpeedMultiplier = 1f;
        public TransformType transformType = TransformType.All;
        readonly List<Transform> m_Targets = new List<Transform>();

        public static event Action<GameObject, TransformGizmo> OnAddedTarget;
        public static event Action<GameObject> OnDeleted;

        public Transform mainTargetRoot => m_Targets.LastOrDefault(t => t != null);
        public int selectedSize() => m_Targets.Count(t => t != null);
        public List<Transform> selectedTargets() => m_Targets.Where(t => t != null).ToList();

        public void AddTarget(Transform target, bool addCommand = true)
        {
            if (target == null || m_Targets.Contains(target)) return;
            m_Targets.Add(target);
            target.GetComponent<ModelController>()?.select();
            OnAddedTarget?.Invoke(target.gameObject, this);
        }

        public void ClearTargets(bool addCommand = true)
        {
            foreach (var t in m_Targets) if (t != null) t.GetComponent<ModelController>()?.unselect();
            m_Targets.Clear();
        }

        public void transformTypeMOVE() => transformType = TransformType.Move;
        public void transformTypeALL() => transformType = TransformType.All;

        public void setCreationHistory(List<GameObject> created) => UndoRedoManager.Insert(new CreationCommand(created));

        public static bool IsPointerOverUIObject() => EventSystem.current != null && EventSystem.current.IsPointerOverGameObject();

        void Update()
        {
            if (isEnabled && Input.GetKeyDown(KeyCode.Delete)) DeleteSelection();
        }

        /// <summary>Deletes what is selected: OnDeleted for each target, then the model is parked away.</summary>
        public void DeleteSelection()
        {
            var targets = m_Targets.Where(t => t != null).ToList();
            ClearTargets();
            foreach (var t in targets)
            {
                OnDeleted?.Invoke(t.gameObject);
                if (t != null) t.GetComponent<ModelController>()?.deleteModel();
            }
        }
    }
}

namespace CommandUndoRedo
{
    public interface ICommand
    {
        void Execute();
        void UnExecute();
    }

    /// <summary>Undoing a creation takes the objects away (deactivated); redoing brings them back.</summary>
    public class CreationCommand : ICommand
    {
        readonly List<GameObject> m_Objects;
        public CreationCommand(List<GameObject> objects) { m_Objects = new List<GameObject>(objects); }
        public void Execute() { foreach (var o in m_Objects) if (o != null) o.SetActive(true); }
        public void UnExecute() { foreach (var o in m_Objects) if (o != null) o.SetActive(false); }
    }

    public static class UndoRedoManager
    {
        static readonly Stack<ICommand> s_Undo = new Stack<ICommand>();
        static readonly Stack<ICommand> s_Redo = new Stack<ICommand>();

        public static void Insert(ICommand command) { s_Undo.Push(command); s_Redo.Clear(); }
        public static void Undo() { if (s_Undo.Count == 0) return; var c = s_Undo.Pop(); c.UnExecute(); s_Redo.Push(c); }
        public static void Redo() { if (s_Redo.Count == 0) return; var c = s_Redo.Pop(); c.Execute(); s_Undo.Push(c); }
    }
}
