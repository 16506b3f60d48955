using GartaLin.Classes;
using uFrame.Kernel;
using UnityEngine;
using UnityEngine.UI;

namespace GartaLin.Services
{
    /// <summary>
    /// Where a tutorial points: a position with the pointer's rotation and its message key.
    /// </summary>
    public class TutorialTargetPosition
    {
        public Vector3 position;
        public Vector3 rotation;
        public string message;

        public TutorialTargetPosition(Vector3 position, Vector3 rotation, string message)
        {
            this.position = position;
            this.rotation = rotation;
            this.message = message;
        }

        public virtual Vector3 GetPosition()
        {
            return position;
        }

        public virtual bool IsDone()
        {
            return false;
        }
    }

    /// <summary>
    /// Points at a map object's hint position and is done once the object has a task.
    /// </summary>
    public class TutorialTargetResourceMapEntity : TutorialTargetPosition
    {
        public ResourceMapEntity entity;

        public TutorialTargetResourceMapEntity(ResourceMapEntity entity, string message)
            : base(entity.GetHintPosition(), Vector3.zero, message)
        {
            this.entity = entity;
        }

        public override Vector3 GetPosition()
        {
            return entity.GetHintPosition();
        }

        public override bool IsDone()
        {
            return uFrameKernel.Container.Resolve<TaskService>().GetTaskForTarget(entity) != null;
        }
    }

    /// <summary>
    /// Shows one tutorial pointer at a time: views holds one pointer object per eTutorialType, its
    /// Text (if any) gets the translated message. It follows its target and hides when the
    /// target is done.
    /// </summary>
    public class NewTutorialService : SystemServiceMonoBehavior
    {
        public enum eTutorialType
        {
            ARROW,
            HAND
        }

        public GameObject[] views = new GameObject[0];
        public TutorialTargetPosition current;
        GameObject view;

        public void ShowTutorial(TutorialTargetPosition target, eTutorialType type)
        {
            HideTutorial();
            current = target;
            view = views[(int)type];
            view.SetActive(true);
            view.transform.position = target.GetPosition();
            view.transform.eulerAngles = target.rotation;
            var text = view.GetComponentInChildren<Text>(true);
            if (text != null)
            {
                text.text = TR._(target.message);
            }
        }

        public void HideTutorial()
        {
            if (view != null)
            {
                view.SetActive(false);
            }
            current = null;
            view = null;
        }

        public void Update()
        {
            if (current != null)
            {
                if (current.IsDone())
                {
                    HideTutorial();
                }
                else
                {
                    view.transform.position = current.GetPosition();
                }
            }
        }
    }
}
