/*
 * Calls the condition on every tick and finishes the first time it returns true.
 */
namespace GartaLin.Classes.CharacterActions
{
    public class CharacterTaskWaitCondition : BrainTask
    {
        public delegate bool ConditionTask(CharacterEntity character);

        private ConditionTask task;

        public CharacterTaskWaitCondition(ConditionTask task)
        {
            this.task = task;
        }

        public override bool Update()
        {
            return task.Invoke(character);
        }

    }
}
