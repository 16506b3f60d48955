using GartaLin.Classes;
using UnityEngine;
using GartaLin.Classes.Goals;
using UniRx;
using uFrame.IOC;
using uFrame.Kernel;
using GartaLin.Components;
using GartaLin.Interfaces;

namespace GartaLin.Services
{
    /// <summary>
    /// Command carrying a path to show as invalid.
    /// </summary>
    public class ShowErrorPathCmd
    {
        public GartaLin.Classes.Path.Path path;

    }

    /// <summary>
    /// Command to show an arrow at a target; timeout and scale default to 1.
    /// </summary>
    public class ShowArrowCmd
    {
        public IHintable target;
        public Vector3 position;
        public float timeout = 1;
        public float scale = 1;
    }
}
