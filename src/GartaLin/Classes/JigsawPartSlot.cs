/*
 * Links a jigsaw slot to the piece that it joins with.
 */
using UnityEngine;

namespace GartaLin.Classes
{
    public class JigsawPartSlot : MonoBehaviour
    {
        public JigsawPart slotObject;
    }
}
