// Stand-in for PlayMaker: [RequiredField], a field the editor asks to be set.
using System;

namespace HutongGames.PlayMaker
{
    public class RequiredFieldAttribute : Attribute
    {
    }
}
