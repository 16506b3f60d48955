/*
 * When the task on this flying resource finishes, unlocks its equipment type and passes whether it
 * was still locked before the call. A thermometer also publishes 1000 points, before the base
 * finish handling runs.
 */
using GartaLin.Services;
using UnityEngine;
using GartaLin.Classes;
using GartaLin.Utils;

namespace GartaLin.Classes
{
    public class EquipmentEntity : ResourceMapEntityFlying
    {
        public EquipmentService.eEquipmentType equipmentType;

        public EquipmentEntity() { }

        public override void OnTaskFinished()
        {
            var equipmentService = uFrame.Kernel.uFrameKernel.Container.Resolve<EquipmentService>();
            equipmentService.UnlockEquipment(equipmentType, !equipmentService.IsEquipmentUnlocked(equipmentType));
            if (equipmentType == EquipmentService.eEquipmentType.THERMOMETER)
            {
                Publish(new PushPointsEvent { points = 1000f });
            }
            base.OnTaskFinished();
        }

    }
}
