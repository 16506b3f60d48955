using GartaLin;
using GartaLin.Classes;
using GartaLin.Classes.Path;
using GartaLin.Components;
using GartaLin.Services;
using uFrame.Kernel;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// What the engine would load from a level scene, built in code: the kernel with the level's
    /// services, and the level itself.
    /// </summary>
    public static class ExampleLevel
    {
        public const string Scene = "level_1";

        /// <summary>
        /// The whole level scene: kernel, scene root and map.
        /// </summary>
        public static void Build()
        {
            BuildKernel();
            new GameObject("scene").AddComponent<GameScene>();
            BuildMap();
        }

        /// <summary>
        /// Path points left to right: home (-5,0), bush (-2,0), stones (1,0), gold (4,0). The
        /// stones block their point, so the gold pile is reached only once they are cleared.
        /// </summary>
        public static void BuildMap()
        {
            var home = Point(-5);
            var bush = Point(-2, home);
            var stones = Point(1, bush);
            Point(4, stones);

            var building = new GameObject("mainbuilding");
            building.transform.position = new Vector3(-5, 1, 0);
            Child(building, "ruin");
            Child(building, "built");
            var main = building.AddComponent<MainBuilding>();
            main.level = 1;
            main.workerPrefab = WorkerPrefab();
            main.enterPoints = new[] { new Vector3(0, -1, 0) };

            MapObject("berrybush", -2);
            stones.objectLinks = new[] { MapObject("stones", 1).gameObject };
            MapObject("goldpile", 4);
        }

        /// <summary>
        /// The template the main building spawns its workers from.
        /// </summary>
        public static GameObject WorkerPrefab()
        {
            var worker = EngineHost.MakePrefab(new GameObject("worker"));
            worker.AddComponent<SpriteRenderer>();
            worker.AddComponent<Animator>();
            worker.AddComponent<WorkerEntity>().id = "worker";
            return worker;
        }

        /// <summary>
        /// A map object of the shipped config (balance.ini section id__0) one unit above its path
        /// point, clickable through a 2D collider.
        /// </summary>
        static ResourceMapEntity MapObject(string id, float x)
        {
            var go = new GameObject(id);
            go.transform.position = new Vector3(x, 1, 0);
            go.AddComponent<SpriteRenderer>();
            go.AddComponent<BoxCollider2D>();
            var entity = go.AddComponent<ResourceMapEntity>();
            entity.guid = id + "-1";
            return entity;
        }

        public static PathPoint Point(float x, params PathPoint[] links)
        {
            var point = new GameObject("point").AddComponent<PathPoint>();
            point.transform.position = new Vector3(x, 0, 0);
            point.links = links;
            return point;
        }

        /// <summary>
        /// Moves the pointer over the object's collider (world to screen through the main
        /// camera) and presses and releases the button, one frame each (step runs a frame).
        /// </summary>
        public static void Click(GameObject target, System.Action step = null)
        {
            step = step ?? (() => EngineHost.Step());
            var world = target.GetComponent<Collider2D>().bounds.center;
            EngineHost.SetPointer(Camera.main.WorldToScreenPoint(world));
            step();
            EngineHost.PressPointer();
            step();
            EngineHost.ReleasePointer();
            step();
        }
        /// <summary>
        /// The kernel object with the services a level uses, the cameras as its children, the
        /// goals panel with its entry template and the "root" that workers are put under.
        /// </summary>
        public static GameObject BuildKernel()
        {
            var kernel = new GameObject("Kernel");
            kernel.AddComponent<uFrameKernel>();
            kernel.AddComponent<PoolService>();
            kernel.AddComponent<TaskService>();
            kernel.AddComponent<GoalService>();
            kernel.AddComponent<PathService>();
            kernel.AddComponent<ResourceManager>();
            kernel.AddComponent<WorkerManager>();
            kernel.AddComponent<InputService>();
            kernel.AddComponent<LocationService>();
            kernel.AddComponent<LevelSettingsService>();
            kernel.AddComponent<LevelRuleController>();
            kernel.AddComponent<AttentionService>();
            kernel.AddComponent<HelperService>();
            kernel.AddComponent<SpellService>();
            kernel.AddComponent<EquipmentService>();
            kernel.AddComponent<ScoreService>();
            kernel.AddComponent<FXService>().originals = new[] { Fx("fx-main-building") };
            kernel.AddComponent<TaskMarkerService>().original = Template<TaskMarkerEntity>("task-marker");
            kernel.AddComponent<TimebarService>().original = Template<TimebarEntity>("timebar");
            kernel.AddComponent<FloatResourceVisualizer>().original = FloatResource();
            kernel.AddComponent<FloatTextVisualizer>().original = Template<FloatTextEntity>("float-text", "label");

            var camera = Child(kernel, "main-camera");
            camera.tag = "MainCamera";
            camera.transform.position = new Vector3(0, 0, -10);
            camera.AddComponent<Camera>();
            camera.AddComponent<MainCamera>();
            Child(kernel, "interface-camera").AddComponent<InterfaceCamera>();

            var panel = new GameObject("goals-panel");
            var entry = Child(panel, "goal-entry");
            entry.AddComponent<RectTransform>();
            entry.AddComponent<CanvasGroup>();
            entry.AddComponent<LayoutElement>();
            Child(entry, "text").AddComponent<Text>();
            entry.AddComponent<UIGoalEntity>();

            new GameObject("root");
            return kernel;
        }

        public static GameObject Child(GameObject parent, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform);
            return go;
        }

        /// <summary>
        /// A pool template (outside the live world) with a CanvasGroup and, if named, a Text child.
        /// </summary>
        static T Template<T>(string name, string textChild = null) where T : Entity
        {
            var go = EngineHost.MakePrefab(new GameObject(name));
            go.AddComponent<RectTransform>();
            go.AddComponent<CanvasGroup>();
            if (textChild != null)
            {
                Child(go, textChild).AddComponent<Text>();
            }
            return go.AddComponent<T>();
        }

        static FloatResourceEntity FloatResource()
        {
            var go = EngineHost.MakePrefab(new GameObject("float-resource"));
            go.AddComponent<CanvasGroup>();
            Child(go, "Image").AddComponent<Image>();
            Child(go, "Text").AddComponent<Text>();
            return go.AddComponent<FloatResourceEntity>();
        }

        public static FXEntity Fx(string name)
        {
            var go = EngineHost.MakePrefab(new GameObject(name));
            var particles = Child(go, "particles");
            particles.AddComponent<ParticleSystem>();
            particles.AddComponent<ParticleSystemRenderer>();
            return go.AddComponent<FXEntity>();
        }
    }
}
