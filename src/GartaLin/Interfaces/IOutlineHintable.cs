using UnityEngine;

namespace GartaLin.Interfaces
{
    public interface IOutlineHintable
    {
        Vector3 GetOutlineHintPosition();
        eAvailableStatus IsOutlineAvailable();
    }
}
