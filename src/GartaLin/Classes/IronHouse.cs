/*
 * Producing building that shows its hints only once its level is above zero.
 */
using GartaLin.Services;
using uFrame.Kernel;
using UniRx;

namespace GartaLin.Classes
{
    public class IronHouse : ProducingBuilding
    {
        protected override bool IsNeedShowHint()
        {
            return level > 0;
        }

        public override void OnInputEnter()
        {
            // Hints show on hover only for an enabled building, or one set to send events while
            // disabled. It also needs no task, or a finished task.
            if (isEnabled || eventOnDisabled)
            {
                var task = uFrameKernel.Container.Resolve<TaskService>().GetTaskForTarget(this);
                if ((task == null || task.status == Task.eTaskStatus.FINISHED))
                {
                    if (IsNeedShowHint())
                    {
                        // showWillProduce is false, so this hint is asked not to show what the
                        // building will produce.
                        Publish(new ShowHintCmd
                        {
                            target = this,
                            showWillProduce = false
                        });

                        Publish(new ShowOutlineHintCmd
                        {
                            target = this
                        });
                    }
                }
            }
        }
    }
}
