/*
 * A CharacterMapEntity subtype with no members of its own; it behaves like its base.
 */
namespace GartaLin.Classes
{
    public class NPCCharacterEntity : CharacterMapEntity
    {
    }
}
