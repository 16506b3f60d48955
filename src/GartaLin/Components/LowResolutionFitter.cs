/*
 * Sets a sibling CanvasScaler to scale with screen size, matching height only, and picks its
 * reference resolution from the current screen. Update reapplies only when the screen size
 * changes. A screen below minWidth or minHeight in either dimension uses the minimum as reference;
 * otherwise it uses 1920×1080.
 */
using UnityEngine;

namespace GartaLin.Components
{
	public class LowResolutionFitter : MonoBehaviour
	{
		public int minWidth = 1024;
		public int minHeight = 768;
		
		private UnityEngine.UI.CanvasScaler canvasScaler;
		private int cachedWidth;
		private int cachedHeight;
		
		
		public void Awake()
		{
			canvasScaler = GetComponent<UnityEngine.UI.CanvasScaler>();
			if (canvasScaler == null)
			{
				// Without a CanvasScaler the component disables itself, so Update never touches
				// the null scaler.
				enabled = false;
			}
		}
		
		public void Update()
		{
			// The caches start at 0, so the first frame always applies a mode.
			if (cachedWidth != UnityEngine.Screen.width || cachedHeight != UnityEngine.Screen.height)
			{
				cachedWidth = UnityEngine.Screen.width;
				cachedHeight = UnityEngine.Screen.height;
				
				UpdateScaleMode();
			}
		}
		
		public void UpdateScaleMode()
		{
			if (cachedWidth < minWidth || cachedHeight < minHeight)
			{
				canvasScaler.uiScaleMode = UnityEngine.UI.CanvasScaler.ScaleMode.ScaleWithScreenSize;
				canvasScaler.referenceResolution = new Vector2(minWidth, minHeight);
				canvasScaler.screenMatchMode = UnityEngine.UI.CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
				// A value of 1 scales by height alone, e.g. a 720-high screen against the 768
				// reference gives 720/768 ≈ 0.94.
				canvasScaler.matchWidthOrHeight = 1;
			}
			else
			{
				canvasScaler.uiScaleMode = UnityEngine.UI.CanvasScaler.ScaleMode.ScaleWithScreenSize;
				canvasScaler.referenceResolution = new Vector2(1920, 1080);
				canvasScaler.screenMatchMode = UnityEngine.UI.CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
				canvasScaler.matchWidthOrHeight = 1;
			}
		}
	}
}
