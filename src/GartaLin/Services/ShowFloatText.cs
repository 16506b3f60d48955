using UnityEngine;

namespace GartaLin.Services
{
    /// <summary>
    /// A text rising over a position for time seconds; punch bounces it instead.
    /// </summary>
    public class ShowFloatText
    {
        public string text;
        public Vector3 position;
        public float time = 2f;
        public bool punch;
    }
}
