using UnityEngine;

namespace GartaLin.Interfaces
{
    /// <summary>
    /// An object that shows a hint, an attention mark or a bar above itself.
    /// </summary>
    public interface IHintable
    {
        Vector3 GetProgressBarPosition();
    }
}
