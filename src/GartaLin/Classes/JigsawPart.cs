/*
 * Lets the player drag jigsaw pieces around the scene, snap them together into rigid groups, and
 * save their layout in the current user profile. A drag is started by input. It runs a coroutine
 * that moves the piece and its whole group, raises them above the other pieces, and clamps them to
 * the screen on release. It then snaps the pieces to nearby matching slots and writes every piece
 * back to storage. Groups are kept symmetric, so every member lists all the others. A win fires
 * when one group holds ten pieces; every piece then returns to its default position and is hidden.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GartaLin.Components;
using GartaLin.Services;
using uFrame.Kernel;

namespace GartaLin.Classes
{
    public class JigsawPart : MapEntity
    {
        /// <summary>
        /// Guards OnInputDown so that a second press does not start a parallel drag coroutine.
        /// </summary>
        bool isDragging;
        /// <summary>
        /// The solved position; pieces are snapped here when the puzzle is completed, or found
        /// already completed on load.
        /// </summary>
        public Vector3 defaultPosition;
        /// <summary>
        /// The other pieces rigidly joined to this one, excluding itself; it starts empty so that
        /// loops work before anything is loaded.
        /// </summary>
        public JigsawPart[] group = new JigsawPart[0];
        public JigsawPart[] links;

        int puzzleNumber;

        public override void Awake()
        {
            base.Awake();
            isNeedAutoalign = false;
            // Pieces the profile has not collected stay inactive, and Check and CheckGroup skip
            // inactive partners.
            if (!UserProfileManager.GetInstance().GetCurrentProfile(true).IsPuzzleCollected(name))
            {
                gameObject.SetActive(false);    
            }
            // The puzzle number is the second underscore-separated token of the scene name, so a
            // scene named "jigsaw_4" gives 4.
            puzzleNumber = int.Parse(Application.loadedLevelName.Split('_')[1]);
        }

        protected override IEnumerator Start()
        {
            Load();
            return base.Start();
        }

        public override void OnInputDown()
        {
            base.OnInputDown();
            if (!isDragging)
            {
                StartCoroutine(_Drag());
            }
        }

        IEnumerator _Drag()
        {
            isDragging = true;
            MoveUp();
            var inputService = uFrameKernel.Container.Resolve<InputService>();
            // Keeps the point where the piece was grabbed under the pointer, instead of jumping
            // the piece's origin to it.
            var offset = inputService.GetPointerPosition() - transform.position;
            while (inputService.GetIsInputDown())
            {
                UpdatePosition(inputService.GetPointerPosition() - offset);
                yield return null;
            }
            // Clamping, snapping and saving happen once, only after the input is released.
            AlignToScreen();
            CheckGroup();
            SaveAll();
            isDragging = false;
        }

        void SetDefaultPosition()
        {
            transform.position = defaultPosition;
        }

        void SaveAll()
        {
            // Every piece writes its row into the profile first, so the single profile Save that
            // follows persists all of them together.
            FindObjectsOfType<JigsawPart>().ToList().ForEach(x => x.Save());
            UserProfileManager.GetInstance().Save();
        }

        void Load()
        {
            var currentUserProfile = UserProfileManager.GetInstance().GetCurrentProfile(true);
            // Storage rows are keyed by scene name plus "_jigsaw_" plus the piece name, matching
            // the key written in Save.
            if (currentUserProfile.storage.ContainsKey(Application.loadedLevelName + "_jigsaw_" + name))
            {
                var storageRow = currentUserProfile.storage[Application.loadedLevelName + "_jigsaw_" + name] as Hashtable;
                transform.position = new Vector3((float)storageRow["x"], (float)storageRow["y"], (float)storageRow["z"]);
                // Group members are restored by looking up their GameObject names, so piece names
                // must be unique in the scene.
                group = (storageRow["group"] as string[]).Select(x => GameObject.Find(x).GetComponent<JigsawPart>()).ToArray();
            }

            // A completed puzzle overrides any saved layout: the piece is locked, placed at its
            // default position and hidden.
            if (currentUserProfile.IsPuzzleCompleted(puzzleNumber))
            {
                GetComponent<Collider2D>().enabled = false;
                transform.position = defaultPosition;
                gameObject.GetComponent<SpriteRenderer>().enabled = false;
            }
        }

        void Save()
        {
            var currentUserProfile = UserProfileManager.GetInstance().GetCurrentProfile(true);
            var storageRow = new Hashtable();
            storageRow.Add("group", group.Select(x => x.name).ToArray());
            storageRow.Add("x", transform.position.x);
            storageRow.Add("y", transform.position.y);
            storageRow.Add("z", transform.position.z);
            storageRow.Add("zrot", transform.eulerAngles.z);
            currentUserProfile.storage[Application.loadedLevelName + "_jigsaw_" + name] = storageRow;
        }

        /// <summary>
        /// Takes the lowest z minus 0.1, so this piece sorts first; then all z values are
        /// renumbered in order from -10 in steps of 0.1, giving three pieces -10, -9.9 and -9.8.
        /// </summary>
        public void MoveUp()
        {
            var min = FindObjectsOfType<JigsawPart>().Select(x => x.transform.position.z).Min();
            UpdatePosition(new Vector3(transform.position.x, transform.position.y, min - 0.1f));
            var sorted = FindObjectsOfType<JigsawPart>().OrderBy(x => x.transform.position.z).ToArray();
            for (var i = 0; i < sorted.Length; i++)
            {
                sorted[i].transform.position = new Vector3(sorted[i].transform.position.x, sorted[i].transform.position.y, -10f + i * 0.1f);
            }
        }

        /// <summary>
        /// Each active group member checks its own slots too, so a snap can happen at any edge of
        /// the moved group.
        /// </summary>
        public void CheckGroup()
        {
            Check();
            foreach (var part in group)
            {
                if (part.gameObject.activeSelf)
                {
                    part.Check();
                }
            }
            CheckWin();
        }

        public void CheckWin()
        {
            // Ten means this piece plus nine grouped pieces.
            if (group.Length + 1 == 10)
            {
                StartCoroutine(WinCoroutine());
            }
        }

        public IEnumerator WinCoroutine()
        {
            SoundManager.GetInstance().PlaySound("complete_puzzle");
            var profile = UserProfileManager.GetInstance().GetCurrentProfile(true);
            profile.SetPuzzleCompleted(puzzleNumber);
            foreach (var jigsawPart in FindObjectsOfType<JigsawPart>())
            {
                jigsawPart.SetDefaultPosition();
                jigsawPart.GetComponent<Collider2D>().enabled = false;
                jigsawPart.GetComponent<SpriteRenderer>().enabled = false;
            }
            FindObjectOfType<JigsawFullImage>().Complete();
            SaveAll();
            yield return null;
        }

        /// <summary>
        /// Looks only at child slots whose partner piece is not already in the group. A slot counts
        /// as a match when it is within 1 unit of its partner in x and y, has an approximately
        /// equal rotation z component, and the partner is active.
        /// </summary>
        public void Check()
        {
            var slots = GetComponentsInChildren<JigsawPartSlot>();
            slots = slots.Where(x => !group.Contains(x.slotObject)).ToArray();
            foreach (var jigsawPartSlot in slots)
            {
                if (((Vector2)jigsawPartSlot.transform.position - (Vector2)jigsawPartSlot.slotObject.transform.position).magnitude < 1f)
                {
                    if (Mathf.Approximately(jigsawPartSlot.transform.rotation.z, jigsawPartSlot.slotObject.transform.rotation.z) && jigsawPartSlot.slotObject.gameObject.activeSelf)
                    {
                        var delta = jigsawPartSlot.transform.position - jigsawPartSlot.slotObject.transform.position;
                        // Moves this piece and its group by the offset so that the slot lands
                        // exactly on its partner.
                        UpdatePosition(transform.position - delta);
                        var newGroup = new List<JigsawPart>();
                        newGroup.Add(this);
                        newGroup.AddRange(group);
                        newGroup.Add(jigsawPartSlot.slotObject);
                        // Merges both groups. If A (grouped with B) snaps to C (grouped with D),
                        // the distinct list becomes A, B, C and D, and each piece gets the other
                        // three.
                        foreach (var groupPart in jigsawPartSlot.slotObject.group)
                        {
                            newGroup.Add(groupPart);
                            newGroup.AddRange(groupPart.group);
                        }
                        newGroup = newGroup.Distinct().ToList();
                        foreach (var part in newGroup)
                        {
                            part.group = newGroup.Where(x => x != part).ToArray();
                        }
                    }
                }
            }
        }

        public void UpdatePosition(Vector3 position)
        {
            // Group members are shifted by the same delta, so the group moves as one rigid body.
            var deltaPos = transform.position - position;
            transform.position = position;
            foreach (var part in group)
            {
                part.transform.position -= deltaPos;
            }
        }

        public void AlignToScreen()
        {
            // Clamps the screen-space point to 0..width and 0..height; the screen z is kept, so
            // converting back preserves the piece's depth.
            var position = Camera.main.WorldToScreenPoint(transform.position);
            if (position.x < 0f) position.x = 0f;
            if (position.x > Screen.width) position.x = Screen.width;
            if (position.y < 0f) position.y = 0f;
            if (position.y > Screen.height) position.y = Screen.height;
            UpdatePosition(Camera.main.ScreenToWorldPoint(position));
        }
    }
}
