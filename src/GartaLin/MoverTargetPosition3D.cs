/*
 * Fixed-position Mover3D target, reached within 0.1 units in x and y with z ignored. For example,
 * (1,1) against (1.05,1.05) is about 0.07 apart.
 */
using UnityEngine;

namespace GartaLin
{
	public class MoverTargetPosition3D : MoverTarget3D
	{
		protected Vector3 position;
		
		public MoverTargetPosition3D(Vector3 position)
		{
			this.position = position;
		}
		
		public override bool IsComplete (Vector3 targetPosition)
		{
			return Vector2.Distance(position, targetPosition) < 0.1f;
		}
		
		public override Vector3 GetPosition ()
		{
			return position;
		}
	}
}
