/*
 * Checks map objects' config by id and level, pooled effects, floating text and the time bar,
 * using either a map built by ExampleLevel.BuildMap or an empty level. Each test loads a world
 * through TestWorld.Load, drives it with uFrameKernel.Instance.Publish or entity methods, and
 * steps simulated time with EngineHost. Every test ends by requiring no engine exceptions. Entity
 * looks objects up by scene name, so it finds only active objects with exactly that name.
 */
using System.Linq;
using Example;
using GartaLin;
using GartaLin.Classes;
using GartaLin.Components;
using GartaLin.Services;
using uFrame.Kernel;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    public class FoundationTests
    {
        /// <summary>
        /// GameObject.Find matches the exact scene name and skips inactive objects.
        /// </summary>
        static T Entity<T>(string name) where T : ResourceMapEntity
        {
            return GameObject.Find(name).GetComponent<T>();
        }

        [Fact]
        public void EntityLoadsConfigForItsIdAndLevel()
        {
            TestWorld.Load(() =>
            {
                // The bridge gets its three state children before ResourceRepairable is added, so
                // the component's Awake sees them; "nothing" has no config section.
                ExampleLevel.BuildMap();
                var bridge = new GameObject("bridge (2)");
                foreach (var state in new[] { "broken", "half", "fixed" })
                {
                    new GameObject(state).transform.SetParent(bridge.transform);
                }
                bridge.AddComponent<ResourceRepairable>();
                new GameObject("nothing").AddComponent<ResourceMapEntity>();
            });
            // Stones config: three interactions, needs one food, yields one material, header
            // "Stones".
            var stones = Entity<ResourceMapEntity>("stones");
            Assert.Equal(3f, stones.GetInteractCount());
            Assert.Equal("FOOD:1", string.Join(",", stones.GetRequire().Select(r => r.Type + ":" + r.Count)));
            Assert.Equal("MATERIALS:1", string.Join(",", stones.GetProduce().Select(r => r.Type + ":" + r.Count)));
            Assert.Equal("Stones", stones.GetHeader());

            // The " (2)" suffix of the object name is dropped for the id, giving "bridge"; at
            // level 0 it requires 2 of a single resource.
            var bridgeEntity = Entity<ResourceRepairable>("bridge (2)");
            Assert.Equal("bridge", bridgeEntity.id);
            Assert.Equal(new[] { 2 }, bridgeEntity.GetRequire().Select(r => r.Count));
            // After LevelUp the level-1 values apply: two workers, 3 materials and 1 gold.
            bridgeEntity.LevelUp();
            Assert.Equal(2, bridgeEntity.GetWorkerCount());
            Assert.Equal("MATERIALS:3,GOLD:1", string.Join(",", bridgeEntity.GetRequire().Select(r => r.Type + ":" + r.Count)));

            // A missing section answers every key with the code's default.
            var unknown = Entity<ResourceMapEntity>("nothing");
            Assert.Equal(1, unknown.GetWorkerCount());
            Assert.Empty(unknown.GetRequire());
            // With no section, the header falls back to the id followed by ".header".
            Assert.Equal("nothing.header", unknown.GetHeader());

            // An object made after the scene has loaded reads its config at once.
            var late = new GameObject("tree (3)").AddComponent<ResourceMapEntity>();
            // Its id from "tree (3)" is "tree", whose config gives four interactions.
            Assert.Equal(4f, late.GetInteractCount());
            Assert.Empty(EngineHost.exceptions);
        }

        [Fact]
        public void EffectPlaysFromPoolAndGoesBack()
        {
            TestWorld.Load(() =>
            {
                ExampleLevel.BuildMap();
                var prefab = EngineHost.MakePrefab(new GameObject("fx-dust"));
                var particles = new GameObject("particles");
                particles.transform.SetParent(prefab.transform);
                // ParticleSystem.MainModule is a struct, but its setters write through to the
                // particle system, so loop and duration take effect.
                var main = particles.AddComponent<ParticleSystem>().main;
                main.loop = false;
                // A 2 s non-looping run outlasts the 1 s timeout, which keeps the timed and
                // untimed cases apart.
                main.duration = 2f;
                particles.AddComponent<ParticleSystemRenderer>();
                TestWorld.AddEffects(prefab.AddComponent<FXEntity>());
            });

            uFrameKernel.Instance.Publish(new PlayFXCmd { fxName = "fx-dust", position = new Vector3(3, 4, -5), timeout = 1f });
            EngineHost.Step(3);
            // Exactly one active FXEntity named "fx-dust" exists; it sits at the published
            // position and is playing.
            var fx = Object.FindObjectsOfType<FXEntity>().Single(x => x.name == "fx-dust");
            Assert.Equal(new Vector3(3, 4, -5), fx.transform.position);
            Assert.True(fx.IsPlaying());

            // Emission stops at the timeout; the copy goes back once its particles are gone.
            EngineHost.RunSeconds(1.1f);
            Assert.False(fx.IsEmissionEnabled());
            Assert.True(fx.gameObject.activeSelf);
            Assert.True(EngineHost.RunUntil(() => !fx.gameObject.activeSelf, 1.5f));

            // Without a timeout it plays until its particles end on their own.
            uFrameKernel.Instance.Publish(new PlayFXCmd { fxName = "fx-dust", position = Vector3.zero });
            // Untimed, with 2 s of particles: the copy is still active at 1.5 s and gone by 3.5 s.
            EngineHost.RunSeconds(1.5f);
            Assert.True(fx.gameObject.activeSelf);
            Assert.True(EngineHost.RunUntil(() => !fx.gameObject.activeSelf, 2f));

            // A map object's progress effect is its own and stops when its task finishes.
            var stones = Entity<ResourceMapEntity>("stones");
            stones.fxProgress = "fx-dust";
            stones.OnTaskStatus(Task.eTaskStatus.RUNNING);
            EngineHost.Step(3);
            // The pool hands out the same copy again, now owned by the stones and placed at their
            // effect point.
            Assert.Same(fx, Object.FindObjectsOfType<FXEntity>().Single(x => x.name == "fx-dust"));
            Assert.Same(stones, fx.owner);
            Assert.Equal(stones.GetFXPosition(), fx.transform.position);
            stones.OnTaskStatus(Task.eTaskStatus.FINISHED);
            Assert.True(EngineHost.RunUntil(() => !fx.gameObject.activeSelf, 2f));
            // The owner is cleared when the copy goes back.
            Assert.Null(fx.owner);
            Assert.Empty(EngineHost.exceptions);
        }

        [Fact]
        public void FloatingTextRisesAndReturnsToPool()
        {
            // An empty level with only the interface camera's fade wired up.
            TestWorld.Load(() => TestWorld.kernel.GetComponentInChildren<InterfaceCamera>().UiFade =
                new GameObject("fade").AddComponent<CanvasGroup>().gameObject.AddComponent<UIFade>());

            uFrameKernel.Instance.Publish(new ShowFloatText { text = "+5", position = new Vector3(1, 2, 0), time = 1f });
            var text = Object.FindObjectsOfType<FloatTextEntity>().Single();
            Assert.Equal("+5", text.GetComponentInChildren<Text>().text);
            Assert.Equal(1f, text.GetComponent<CanvasGroup>().alpha);
            EngineHost.RunSeconds(0.5f);
            // Worked numbers: starting at y 2 with time 1, the text is partway up at 0.5 s, and it
            // ends at y 2.5 with alpha 0 when it goes inactive.
            Assert.InRange(text.transform.position.y, 2.05f, 2.49f);

            Assert.True(EngineHost.RunUntil(() => !text.gameObject.activeSelf, 1f));
            Assert.Equal(2.5f, text.transform.position.y, 3);
            Assert.Equal(0f, text.GetComponent<CanvasGroup>().alpha);

            // The next text reuses the same copy.
            uFrameKernel.Instance.Publish(new ShowFloatText { text = "-1", position = Vector3.zero, time = 1f });
            // Publishing again reactivates that same copy with the new text.
            Assert.True(text.gameObject.activeSelf);
            Assert.Equal("-1", text.GetComponentInChildren<Text>().text);

            // A location switch takes it back at once; its tween does not return it a second time.
            uFrameKernel.Instance.Publish(new SwitchLocationCmd());
            Assert.False(text.gameObject.activeSelf);
            uFrameKernel.Instance.Publish(new ShowFloatText { text = "a", position = Vector3.zero, time = 1f, punch = true });
            EngineHost.RunSeconds(1.5f);
            uFrameKernel.Instance.Publish(new ShowFloatText { text = "b", position = Vector3.zero, time = 1f });
            uFrameKernel.Instance.Publish(new ShowFloatText { text = "c", position = Vector3.zero, time = 1f });
            EngineHost.RunSeconds(0.5f);
            // "a" ends within 1.5 s; "b" and "c" then need two copies at once, and exactly two
            // active copies exist.
            Assert.Equal(2, Object.FindObjectsOfType<FloatTextEntity>().Length);
            Assert.Empty(EngineHost.exceptions);
        }

        [Fact]
        public void TimeBarFollowsTargetProgress()
        {
            TestWorld.Load(ExampleLevel.BuildMap);
            var stones = Entity<ResourceMapEntity>("stones");
            // The offset moves the bar point one unit up; the bar appears at
            // GetProgressBarPosition.
            stones.progressBarPointOffset = new Vector3(0, 1, 0);

            stones.OnTaskStatus(Task.eTaskStatus.RUNNING);
            // RUNNING creates a single bar targeting the stones, and progress 0.25 passes straight
            // through to it.
            var bar = Object.FindObjectsOfType<TimebarEntity>().Single();
            Assert.Same(stones, bar.target);
            Assert.Equal(stones.GetProgressBarPosition(), bar.transform.position);
            stones.OnTaskProgress(0.25f);
            Assert.Equal(0.25f, bar.progress);

            stones.OnTaskStatus(Task.eTaskStatus.FINISHED);
            // FINISHED hides the bar.
            Assert.False(bar.gameObject.activeSelf);
            Assert.Empty(EngineHost.exceptions);
        }
    }
}
