/*
 * Runs a clickable fish that switches between a hidden and a visible phase on one shared timer,
 * with the phase lengths read from config. LoadConfig ends by hiding the fish, which picks the
 * first random hidden time. Until then inactiveTimeout stays at float.MaxValue, so the fish never
 * appears. Update counts time while the kernel is loaded and changes phase when the current limit
 * is reached. Clicking the visible fish hides it and, when a trail is set, flies the trail to the
 * spell bar's fill point before the points are published.
 */
using GartaLin.Classes;
using GartaLin.Services;
using uFrame.Kernel;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Assets.Game.Classes
{
    public class GoldFishEntity : ResourceMapEntity
    {
        public GameObject openState;
        public GameObject closeState;

        /// <summary>
        /// True only during the visible phase; Update and OnInputDown both branch on it.
        /// </summary>
        bool isActive = false;
        /// <summary>
        /// Seconds since the last phase change; HideGoldFish and ShowGoldFish both reset it to
        /// zero.
        /// </summary>
        float timer = 0f;
        float minHiddentime;
        float maxHiddentime;
        float visibletime;
        float points;

        public FXEntity trail;

        /// <summary>
        /// Length of the current hidden phase; the max value keeps the fish hidden until
        /// HideGoldFish picks a real value.
        /// </summary>
        float inactiveTimeout = float.MaxValue;

        public override void Awake()
        {
            base.Awake();

            isActive = false;
            timer = 0f;

            openState.SetActive(false);
            closeState.SetActive(false);
        }

        public override void LoadConfig()
        {
            base.LoadConfig();

            minHiddentime = config.GetFloat("minhiddentime", 0);
            maxHiddentime = config.GetFloat("maxhiddentime", 0);

            visibletime = config.GetFloat("visibletime", 0);
            points = config.GetFloat("points", 0);

            HideGoldFish();
        }

        public override string GetTableKey()
        {
            return "clickobjects";
        }

        public override void OnInputDown()
        {
            if (isActive)
            {
                HideGoldFish();

                if (trail != null)
                {
                    StartCoroutine(Moving());
                }
            }
        }

        System.Collections.IEnumerator Moving()
        {
            trail.StartEmission();

            // The target is the spell bar's fill image, looked up by its full hierarchy path each
            // time the trail flies.
            var image = GameObject.Find("Kernel/UICanvas/ui-spell-panel/spell-bar/fill-bar").GetComponent<Image>();

            var corners = new Vector3[4];
            image.rectTransform.GetWorldCorners(corners);

            for (var i = 0; i < corners.Length; i += 1)
            {
                corners[i].z = 1f;
            }

            // Corners run bottom-left, top-left, top-right, bottom-right, so the distance from
            // corner 1 to 2 is the bar width.
            var distance = Vector2.Distance(corners[1], corners[2]);

            var w = Mathf.Lerp(0f, distance, image.fillAmount);
            // For example, with fill 0.5 and a width of 4 the target is 2 units right of the
            // left edge, at mid height.
            var position = new Vector3(corners[0].x + w, (corners[0].y + corners[1].y) / 2f, 0);

            var beginPosition = trail.transform.position;

            var moving = true;

            var elapsed = 0f;

            while (moving)
            {
                elapsed += Time.deltaTime;
                // Lerp clamps its factor at 1, so the trail reaches the target after about one
                // second whatever the distance.
                trail.transform.position = Vector3.Lerp(beginPosition, position, elapsed);
                yield return null;
                // A squared distance under 0.05 means a distance under about 0.22 units; the check
                // runs after the yield, against the position set before it.
                if ((trail.transform.position - position).sqrMagnitude < 0.05f)
                {
                    // Points are pushed once, on arrival; clearing moving ends the loop after the
                    // one-second pause.
                    Publish(new PushPointsEvent { points = points });
                    moving = false;
                    trail.StopEmission();
                    Publish(new PlayFXCmd
                    {
                        fxName = "fx-gold-fish-ui",
                        owner = this,
                        timeout = 0,
                        position = trail.transform.position
                    });
                    yield return new WaitForSeconds(1);
                    // Returns the trail to the fish so the next flight starts from there.
                    trail.transform.position = transform.position;
                }
            }
        }

        public override void Update()
        {
            base.Update();

            if (!uFrameKernel.IsKernelLoaded)
                return;

            timer += Time.deltaTime;

            if (isActive)
            {
                // Example: with visibletime 3, the fish hides on the first frame at least three
                // seconds after it was shown.
                if (visibletime <= timer)
                {
                    HideGoldFish();
                }
            }
            else
            {
                if (inactiveTimeout <= timer)
                {
                    ShowGoldFish();

                    if (fsm != null)
                    {
                        fsm.SendEvent("GOLDFISH_SHOW");
                    }
                }
            }
        }

        private void HideGoldFish()
        {
            timer = 0f;
            // For example, a min of 5 and a max of 10 give a hidden phase of 5 to 10 seconds.
            inactiveTimeout = Random.Range(minHiddentime, maxHiddentime);

            openState.SetActive(false);
            closeState.SetActive(true);

            isActive = false;

            // This effect and the splash sound also play at load, because LoadConfig calls this
            // method.
            Publish(new PlayFXCmd { fxName = "fx-gold-fish", owner = this, position = transform.position, timeout = 0 });
            SoundManager.GetInstance().PlaySound(transform.position, "fish_splash");
        }

        private void ShowGoldFish()
        {
            timer = 0f;

            openState.SetActive(true);
            closeState.SetActive(false);

            isActive = true;

            Publish(new PlayFXCmd { fxName = "fx-gold-fish", owner = this, position = transform.position, timeout = 0 });
        }
    }
}
