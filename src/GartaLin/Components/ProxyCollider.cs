/*
 * Holds a link from this object to another GameObject in parent; it has no behavior of its own.
 */
using UnityEngine;

namespace GartaLin.Components
{
	public class ProxyCollider : MonoBehaviour
	{
		public GameObject parent;
	}
}
