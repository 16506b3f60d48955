/*
 * Floating label for a pooled resource amount. Awake caches the text, the icon from the child
 * named "Image" and the CanvasGroup, and keeps the label invisible until it is fetched from the
 * pool. Setup writes the prefix plus the count, for example "+" and 5 give "+5", and loads the
 * icon "Icons/SimpleResources/" plus the lowercase type name.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using GartaLin.Services;
using GartaLin.Utils;

namespace GartaLin.Classes
{
    public class FloatResourceEntity : Entity
    {
        private Text textMesh;
        private Image sprite;
        
        private CanvasGroup canvasGroup;

        public FloatResourceEntity() { }

        public override void Awake()
        {
            base.Awake();
            textMesh = GetComponentInChildren<Text>();
            sprite = transform.Find("Image").GetComponentInChildren<Image>();
            canvasGroup = GetComponent<CanvasGroup>();
            canvasGroup.alpha = 0;
        }

        public void Setup(Resource resource, Color color, string prefix)
        {
            textMesh.text = prefix + resource.Count.ToString();
            textMesh.color = color;
            sprite.sprite = SpriteDatabase.GetSprite("Icons/SimpleResources/" + resource.Type.ToString().ToLower());
        }
        
        public override void OnPoolFetch()
        {
            base.OnPoolFetch();
            canvasGroup.alpha = 1;
        }

        public override void OnPoolRelease()
        {
            base.OnPoolRelease();
            canvasGroup.alpha = 0;
        }
    }
}
