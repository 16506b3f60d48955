/*
 * Image that shifts against the mouse. Its rect grows by up to scaleDistance on the side away from
 * the pointer and eases toward the new offsets each frame.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GartaLin.Components
{
    public class ParallaxImage : Image
	{
		private float scaleDistance = 20;
        private float speed = 2;
		
		public void Update()
		{
			float xOffset = Mathf.Clamp01(Input.mousePosition.x / Screen.width);
			float yOffset = Mathf.Clamp01(Input.mousePosition.y / Screen.height);
			
			// With the pointer at the right edge, xOffset 1 gives left -20 and right 0, so the
			// rect reaches 20 units past its left edge. At the left edge it reaches 20 units past
			// its right.
			float left = Mathf.Lerp(-scaleDistance, 0, 1 - xOffset);
			float right = Mathf.Lerp(0, -scaleDistance, 1 - xOffset);
			
			float bottom = Mathf.Lerp(-scaleDistance, 0, 1 - yOffset);
			float up = Mathf.Lerp(0, -scaleDistance, 1 - yOffset);

            // Each frame closes a deltaTime*speed share of the gap, about 0.03 at 60 fps.
            rectTransform.offsetMin = Vector2.Lerp(rectTransform.offsetMin, new Vector2(left, bottom), Time.deltaTime * speed);
            rectTransform.offsetMax = Vector2.Lerp(rectTransform.offsetMax, new Vector2(-right, -up), Time.deltaTime * speed);
		}
	}
}
