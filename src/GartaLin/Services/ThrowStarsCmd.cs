/*
 * Stars that ScoreService adds to the level's total, together with a position.
 */
using UnityEngine;

namespace GartaLin.Services
{
    public class ThrowStarsCmd
    {
        public Vector3 position;
        public int count;
    }
}
