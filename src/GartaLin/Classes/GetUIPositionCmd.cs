/*
 * Command object holding which UI element is asked about and a slot for its position.
 */
using UnityEngine;

namespace GartaLin.Classes
{
    public class GetUIPositionCmd
    {
        public enum eElementType
        {
            DAYTIME,
            SPELL,
            LEVELTIME,
            SCORE
        }

        public eElementType elementType;

        public Vector3 result;
    }

}
