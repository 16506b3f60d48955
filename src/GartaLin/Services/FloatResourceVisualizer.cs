using GartaLin.Classes;
using UniRx;
using uFrame.IOC;
using uFrame.Kernel;
using UnityEngine;

namespace GartaLin.Services
{
    /// <summary>
    /// Amounts rising over a position, e.g. "+2" beside a gold icon when goods are delivered.
    /// </summary>
    public class ShowFloatResources
    {
        public Resource[] resources;
        public Vector3 position;
        public Color color = Color.white;
        public string prefix = "+";
    }

    /// <summary>
    /// Shows each resource of a ShowFloatResources as a pooled FloatResourceEntity rising one after
    /// another; each goes back to the pool once its tween ends.
    /// </summary>
    public class FloatResourceVisualizer : SystemServiceMonoBehavior
    {
        [Inject]
        public PoolService poolService;
        public FloatResourceEntity original;
        public float time = 1.5f;

        public override void Setup()
        {
            base.Setup();
            poolService.Register(original, 1);
            this.OnEvent<ShowFloatResources>().Subscribe(x => ShowResources(x.resources, x.position, x.color, x.prefix));
        }

        public void ShowResources(Resource[] resources, Vector3 position, Color color, string prefix)
        {
            for (int count = 0; count < resources.Length; count++)
            {
                FloatResourceEntity entity = poolService.Fetch(original.GetPoolName()) as FloatResourceEntity;
                entity.Setup(resources[count], color, prefix);
                entity.transform.position = position;
                iTween.MoveAdd(entity.gameObject, iTween.Hash("delay", count * 0.2f,
                                  "y", 0.5f + count * 0.2f,
                                  "time", time,
                                  "oncompletetarget", this.gameObject,
                                  "oncomplete", "OnCompleteAnimation",
                                  "oncompleteparams", entity));
            }
        }

        public void OnCompleteAnimation(object entity)
        {
            poolService.Release(entity as FloatResourceEntity);
        }
    }
}
