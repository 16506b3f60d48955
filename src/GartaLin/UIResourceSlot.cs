/*
 * One HUD resource counter. Awake finds the child "Image" and "Text", collects every
 * ParticleSystem under "fx-stars-bonus", stops them and records the text's starting colour as
 * defaultColor. PunchColor flashes the text toward a colour and back, and the effect methods
 * restart or stop the particles. UIResourceManagerShowFXEvent is an empty event that asks the
 * manager to play the effect.
 */
using UnityEngine;
using GartaLin.Utils;
using UnityEngine.UI;

namespace GartaLin
{
    public class UIResourceSlot : UIEntity
    {
        Image image;
        Text text;

        public Color defaultColor;
        public ParticleSystem[] pSystems;
        public Resource.eType rType;

        public override void Awake()
        {
            image = transform.Find("Image").GetComponent<Image>();
            text = transform.Find("Text").GetComponent<Text>();
            pSystems = transform.Find("fx-stars-bonus").GetComponentsInChildren<ParticleSystem>();
            StopEmission();
            // Captured in Awake, so PunchColor fades back to the colour the text had at that
            // point.
            defaultColor = text.color;
        }


        public void SetIcon(string path)
        {
            image.sprite = SpriteDatabase.GetSprite(path);
        }

        public void SetText(string txt)
        {
            text.text = txt;
        }

        public virtual void StartEmission()
        {
            for (int i = 0; i < pSystems.Length; i++)
            {
                pSystems[i].Clear(true);
                // After Clear, a tiny simulate step with restart resets the systems so Play starts
                // from empty.
                pSystems[i].Simulate(0.0001f, true, true);
                pSystems[i].Play(true);
            }
        }

        public virtual void StopEmission()
        {
            for (int i = 0; i < pSystems.Length; i++)
            {
                pSystems[i].Stop(true);
            }
        }

        public void PunchColor(Color c)
        {
            // Scales up briefly, fades the text to c over 0.3 s, then after a 0.3 s delay back to
            // defaultColor over 0.3 s, 0.6 s in all.
            iTween.PunchScale(gameObject, iTween.Hash("amount", Vector3.one * 0.2f));
            iTween.ValueTo(gameObject, iTween.Hash("onupdate", "OnColorTween", "time", 0.3f, "from", defaultColor, "to", c));
            iTween.ValueTo(gameObject, iTween.Hash("delay", 0.3f, "onupdate", "OnColorTween", "time", 0.3f, "from", c, "to", defaultColor));
        }

        /// <summary>
        /// iTween calls this by the name given as onupdate, so renaming it breaks the colour flash.
        /// </summary>
        public void OnColorTween(Color value)
        {
            text.color = value;
        }
    }

    public class UIResourceManagerShowFXEvent
    {

    }

}
