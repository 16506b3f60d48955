using GartaLin.Services;
using UnityEngine;

namespace GartaLin.Interfaces
{
    /// <summary>
    /// An object that shows a hint, an attention mark or a bar above itself.
    /// </summary>
    public interface IHintable
    {
        GameObject GetGameObject();
        string GetHeader();
        string GetDescription();
        Vector3 GetHintPosition();
        Vector3 GetProgressBarPosition();
        eHintType GetHintType();
        float GetHintScale();
    }
}
