/*
 * Position target tied to a path. On arrival it finds the path's point at its position, moves the
 * mover onto that point's layer and notifies each linked object.
 */
using UnityEngine;
using GartaLin.Classes.Path;

namespace GartaLin
{
	public class MoverTargetPathPosition : MoverTargetPosition
	{
		private Path path;
	
		public MoverTargetPathPosition(Vector3 position, Path path) : base(position)
		{
			this.path = path;
		}
		
		public override void Complete (Mover mover)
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
