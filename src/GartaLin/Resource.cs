/*
 * An amount of one resource type.
 */
namespace GartaLin
{
    public class Resource
    {
        public enum eType
        {
            FOOD,
            GOLD,
            MATERIALS,
            SECRET
        }

        public eType Type;
        public int Count;

        public Resource(eType type, int count)
        {
            Type = type;
            Count = count;
        }

        /// <summary>
        /// Because Resource is a class, this makes a new object, so changing the copy's count
        /// leaves the original unchanged.
        /// </summary>
        public Resource Clone()
        {
            return new Resource(Type, Count);
        }
    }
}
