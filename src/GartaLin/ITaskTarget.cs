/*
 * Everything the task system asks of an object that workers are sent to. This covers its positions
 * and its marker and bar spots, and the workers and resources it needs or yields. It also covers
 * its interaction and availability checks and the callbacks for task setup, status, progress and
 * worker animation events.
 */
using GartaLin.Classes;
using UnityEngine;

namespace GartaLin
{
    public interface ITaskTarget
    {
        GameObject GetGameObject();
        Vector3 GetPosition();
        Vector3 GetTaskMarkerPosition();
        Vector3 GetProgressBarPosition();
        WorkerEntity.eWorkerType GetWorkerType();
        int GetWorkerCount();
        Resource[] GetRequire();
        Resource[] GetProduce();
        float GetInteractCount();
        float GetInteractAction();
        string GetInteractSoundKey();
        eSoundMode GetInteractSoundMode();
        bool IsWorkAvailable();
        bool IsWorkAvailableForBot();
        bool CanOrderTask();
        bool CanTransiteToPending();
        eAvailableStatus OnTryPushTask();
        void SetupPreTask(Brain brain);
        void SetupTask(Brain brain);
        void OnTaskStatus(Task.eTaskStatus taskStatus);
        void OnTaskProgress(float progress);
        void OnWorkerAnimatorEvent(string ev);
    }
}
