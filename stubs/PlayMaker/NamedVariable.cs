// Stand-in for PlayMaker: NamedVariable, the base of the Fsm* variables (their name).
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
