/*
 * Tracks the equipment in use. Each unlock is stored as a boolean flag named "equipment_" plus the
 * enum member's name, for example equipment_SPEED_UP. Every unlock is announced with
 * ChangeEquipmentEvent.
 */
using GartaLin.Classes;
using uFrame.Kernel;

namespace GartaLin.Services
{
    public class ChangeEquipmentEvent
    {
        /// <summary>
        /// Copied from the isNew argument of UnlockEquipment.
        /// </summary>
        public bool isNew;
    }

    /// <summary>
    /// The equipment in use. Unlocked equipment is kept in the current profile; picking one up
    /// puts it in use.
    /// </summary>
    public class EquipmentService : SystemServiceMonoBehavior
    {
        public enum eEquipmentType
        {
            NONE,
            SPEED_UP,
            SLOW_BOMBS,
            THERMOMETER
        }

        public eEquipmentType current = eEquipmentType.NONE;

        public eEquipmentType GetCurrentEquipment()
        {
            return current;
        }

        public bool IsEquipmentUnlocked(eEquipmentType type)
        {
            // The key comes from the enum member's name, so renaming a member loses its stored
            // unlock.
            return UserProfileManager.GetInstance().GetCurrentProfile().GetStorageBool("equipment_" + type);
        }

        public void UnlockEquipment(eEquipmentType type, bool isNew)
        {
            UserProfileManager.GetInstance().GetCurrentProfile().storage["equipment_" + type] = true;
            // Even if the item was already unlocked, it becomes current and the event is published
            // again on every call.
            current = type;
            Publish(new ChangeEquipmentEvent { isNew = isNew });
        }
    }
}
