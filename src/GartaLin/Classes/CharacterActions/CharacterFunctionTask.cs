/*
 * Runs the given delegate once against the owning character on the first Update and finishes at
 * once, placing an arbitrary action at an exact spot in the Brain queue.
 */
namespace GartaLin.Classes.CharacterActions
{
    public class CharacterFunctionTask : BrainTask
    {
        public delegate void FunctionTask(CharacterEntity character);

        private FunctionTask task;

        public CharacterFunctionTask(FunctionTask task)
        {
            this.task = task;
        }

        public override bool Update()
        {
            this.task.Invoke(character);
            return true;
        }
    }
}
