/*
 * Base Mover3D target: sits at the origin, counts as reached at once and does nothing on
 * completion.
 */
using UnityEngine;

namespace GartaLin
{
	public class MoverTarget3D
	{	
		public virtual bool IsComplete(Vector3 position) {
			return true;
		}
		
		public virtual Vector3 GetPosition()
		{
			return Vector3.zero;
		}
		
		public virtual void Complete(Mover3D mover) {}
	}
}
