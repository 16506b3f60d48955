/*
 * Drives the HUD resource counters. Awake turns each child into a UIResourceSlot whose type is the
 * child's index in Resource.eType and hides the last two slots. Level settings can give those two
 * slots extra resource types. Events then update a slot's text, flash it on gains, losses and
 * caps, and play the star effect on all slots for 3 seconds.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GartaLin.Services;
using uFrame.Kernel;
using GartaLin.Utils;
using UnityEngine.UI;
using UniRx;

namespace GartaLin
{
    public class UIResourceManager : UIEntity
    {
        /// <summary>
        /// Layout shown when the level adds no extra resource; plus1 and plus2 replace it for one
        /// or two extras.
        /// </summary>
        public GameObject normal;
        public GameObject plus1;
        public GameObject plus2;

        /// <summary>
        /// One slot per child, in child order.
        /// </summary>
        UIResourceSlot[] uiSlots;

        public override void Awake()
        {
            plus1.gameObject.SetActive(false);
            plus2.gameObject.SetActive(false);
            uiSlots = new UIResourceSlot[transform.childCount];
            for (int i = 0; i < uiSlots.Length; i++)
            {
                uiSlots[i] = transform.GetChild(i).gameObject.AddComponent<UIResourceSlot>();
                // Child order must match Resource.eType order: child 0 gets the enum value 0,
                // child 1 the value 1, and so on.
                uiSlots[i].rType = (Resource.eType)i;
            }

            // The last two slots are reserved for extra resources and stay hidden unless level
            // settings name them.
            uiSlots[uiSlots.Length - 1].gameObject.SetActive(false);
            uiSlots[uiSlots.Length - 2].gameObject.SetActive(false);

            this.OnEvent<LevelSettingsServiceLoadedEvent>().Subscribe(OnLevelSettingsLoaded);
            this.OnEvent<EventResourcesChanged>().Subscribe(OnResourceChanged);
            this.OnEvent<EventMaxResourcesReached>().Subscribe(OnResourcesMaxReached);
            this.OnEvent<UIResourceManagerShowFXEvent>().Subscribe((mevent) => { ShowFx(); });

           

            this.OnEvent<PushResourcesCmd>().Subscribe(x =>
           {
               foreach (var resource in x.resources)
               {
                   // FindIndex returns the first slot of that type, so if a retyped extra slot
                   // shares a type with an earlier child, only the earlier one flashes.
                   int index = System.Array.FindIndex(uiSlots, slot => slot.rType == resource.Type);
                   // Types without a slot and zero or negative counts are ignored, so only real
                   // gains flash.
                   if (index > -1 && index < uiSlots.Length && resource.Count > 0)
                   {
                       uiSlots[index].PunchColor(uiSlots[index].defaultColor);
                   }
               }
           });

            this.OnEvent<PopResourcesCmd>().Subscribe(x =>
           {
               foreach (var resource in x.resources)
               {
                   int index = System.Array.FindIndex(uiSlots, slot => slot.rType == resource.Type);
                   // Losses flash red, again only for positive counts and types that have a slot.
                   if (index > -1 && index < uiSlots.Length && resource.Count > 0)
                   {
                       uiSlots[index].PunchColor(Color.red);
                   }
               }
           });
        }

        public void OnLevelSettingsLoaded(LevelSettingsServiceLoadedEvent e)
        {
            string config = uFrame.Kernel.uFrameKernel.Container.Resolve<LevelSettingsService>().levelConfig.GetString("additionalresource", string.Empty);
            // Splits the comma list and trims it, e.g. "Gold, Stone," gives Gold and Stone.
            List<string> resourceTypes =
                        config.Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).Where(x => !string.IsNullOrEmpty(x)).ToList();

            // Zero entries, or three or more, change nothing and keep the normal layout.
            if (resourceTypes.Count == 1)
            {
                normal.SetActive(false);
                plus1.SetActive(true);
                // Names parse case-insensitively, and a name that is not a Resource.eType member
                // makes Enum.Parse throw; the icon path uses the name as written, e.g.
                // Icons/SimpleResources/Gold.
                uiSlots[uiSlots.Length - 2].rType = (Resource.eType)System.Enum.Parse(typeof(Resource.eType), resourceTypes[0], true);
                uiSlots[uiSlots.Length - 2].transform.Find("Image").GetComponent<Image>().sprite = SpriteDatabase.GetSprite("Icons/SimpleResources/" + resourceTypes[0]);
                uiSlots[uiSlots.Length - 2].gameObject.SetActive(true);
            }
            else if (resourceTypes.Count == 2)
            {
                normal.SetActive(false);
                plus2.SetActive(true);
                uiSlots[uiSlots.Length - 2].rType = (Resource.eType)System.Enum.Parse(typeof(Resource.eType), resourceTypes[0], true);
                uiSlots[uiSlots.Length - 2].transform.Find("Image").GetComponent<Image>().sprite = SpriteDatabase.GetSprite("Icons/SimpleResources/" + resourceTypes[0]);
                uiSlots[uiSlots.Length - 2].gameObject.SetActive(true);
                uiSlots[uiSlots.Length - 1].rType = (Resource.eType)System.Enum.Parse(typeof(Resource.eType), resourceTypes[1], true);
                uiSlots[uiSlots.Length - 1].transform.Find("Image").GetComponent<Image>().sprite = SpriteDatabase.GetSprite("Icons/SimpleResources/" + resourceTypes[1]);
                uiSlots[uiSlots.Length - 1].gameObject.SetActive(true);
            }
        }

        public void OnResourcesMaxReached(EventMaxResourcesReached e)
        {
            for (int i = 0; i < uiSlots.Length; i++)
            {
                // Only the first slot of the capped type flashes red.
                if (uiSlots[i].rType == e.type)
                {
                    uiSlots[i].PunchColor(Color.red);
                    break;
                }
            }

        }

        public void OnResourceChanged(EventResourcesChanged e)
        {
            for (int i = 0; i < uiSlots.Length; i++)
            {
                if (uiSlots[i].rType == e.Type)
                {
                    // Only the first slot of the changed type shows the new count.
                    uiSlots[i].SetText(e.Count.ToString());
                    break;
                }
            }

        }

        public void ShowFx()
        {
            StartCoroutine(FXPlaying());
        }

        /// <summary>
        /// Each call runs its own coroutine, so after overlapping calls the first one's stop ends
        /// all emission 3 s after that first call.
        /// </summary>
        IEnumerator FXPlaying()
        {
            for (int i = 0; i < uiSlots.Length; i++)
            {
                uiSlots[i].StartEmission();
            }
            yield return new WaitForSeconds(3f);
            for (int i = 0; i < uiSlots.Length; i++)
            {
                uiSlots[i].StopEmission();
            }
        }


    }

}
