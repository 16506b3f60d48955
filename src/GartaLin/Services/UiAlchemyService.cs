/*
 * Declares the commands that carry an alchemy building whose alchemy UI should be shown or hidden.
 */
using GartaLin.Classes;
using UnityEngine;
using GartaLin.Classes.Path;
using uFrame.IOC;
using uFrame.Kernel;
using GartaLin.Interfaces;
using UniRx;

namespace GartaLin.Services
{
    public class ShowUIAlchemyCmd
    {
        public AlchemyBuilding target;
    }

    public class HideUIAlchemyCmd
    {
        public AlchemyBuilding target;
    }
}
