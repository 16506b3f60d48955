/*
 * State action that, on entry, asks NewTutorialService from the uFrame container to show a
 * tutorial of the chosen type with fsmMessage, then finishes. The target object picks the kind: a
 * ResourceMapEntity target, a position target, or a fixed point beside slot-0.
 */
using UnityEngine;
using GartaLin.Services;
using HutongGames.PlayMaker;
using GartaLin.Classes;

[UIHint(UIHint.Variable)]
[HutongGames.PlayMaker.Tooltip("Custom actions")]
public class FSM_Tutorial : FsmStateAction
{

    public FsmGameObject targetGameObject = new FsmGameObject();

    /// <summary>
    /// Stored as an FsmEnum of NewTutorialService.eTutorialType with value 0 by default, and cast
    /// back to that enum on use.
    /// </summary>
    public FsmEnum fsmEnum = new FsmEnum("TutorialType", typeof(NewTutorialService.eTutorialType), 0);

    public FsmString fsmMessage = new FsmString();


    public override void Reset()
    {
        base.Reset();
        targetGameObject.Value = null;

    }

    public override void OnEnter()
    {      
        base.OnEnter();
        if (targetGameObject.Value != null)
        {
            if (targetGameObject.Value.GetComponent<ResourceMapEntity>() != null)
            {
                uFrame.Kernel.uFrameKernel.Container.Resolve<NewTutorialService>().ShowTutorial(new TutorialTargetResourceMapEntity(targetGameObject.Value.GetComponent<ResourceMapEntity>(), fsmMessage.Value), (NewTutorialService.eTutorialType)fsmEnum.Value);
            }
            else
            {
                uFrame.Kernel.uFrameKernel.Container.Resolve<NewTutorialService>().ShowTutorial(new TutorialTargetPosition(targetGameObject.Value.transform.position, Vector3.zero, fsmMessage.Value), (NewTutorialService.eTutorialType)fsmEnum.Value);
            }

        }
        else
        {
            // Without a target the point is slot-0's position moved 1.5 to the left: slot-0 at x=4
            // gives x=2.5, with second vector (0,0,90).
            uFrame.Kernel.uFrameKernel.Container.Resolve<NewTutorialService>().ShowTutorial(new TutorialTargetPosition(GameObject.Find("slot-0").transform.position + Vector3.left*1.5f, new Vector3(0, 0, 90), fsmMessage.Value), (NewTutorialService.eTutorialType)fsmEnum.Value);
        }

        Finish();


    }


}
