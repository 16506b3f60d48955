// Stand-in for PlayMaker: NamedVariable, the base of the Fsm* variables (a name and a value).
namespace HutongGames.PlayMaker
{
    public class NamedVariable
    {
        public string Name;

        public NamedVariable()
        {
        }

        public NamedVariable(string name)
        {
            Name = name;
        }
    }
}
