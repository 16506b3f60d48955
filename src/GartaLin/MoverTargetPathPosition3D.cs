/*
 * Path target for Mover3D. On arrival it finds the point at its position and sends OnPathCompleted
 * to each linked object. Mover3D.CompletePathPoint does nothing.
 */
using UnityEngine;
using GartaLin.Classes.Path;

namespace GartaLin
{
	public class MoverTargetPathPosition3D : MoverTargetPosition3D
	{
		private Path path;
	
		public MoverTargetPathPosition3D(Vector3 position, Path path) : base(position)
		{
			this.path = path;
		}
		
		public override void Complete (Mover3D mover)
		{
			base.Complete (mover);
		
			PathPoint point = path.GetPoint(position);
			if (point != null)
			{
				mover.CompletePathPoint(point);
				
				for(int i = 0; i < point.objectWeakLinks.Length; i++)
				{
					// Receivers get a hashtable with the point and the mover; objects lacking
					// OnPathCompleted are skipped.
					point.objectWeakLinks[i].SendMessage("OnPathCompleted", iTween.Hash("point", point, "mover", mover), SendMessageOptions.DontRequireReceiver);
				}
			}
		}
	}
}
