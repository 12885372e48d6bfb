using System;
using UnityEngine;

namespace ElveNo
{
    /// <summary>
    /// Sends game telemetry events (through the publisher SDK).
    /// </summary>
    public class ATelemetryManager : MonoBehaviour
    {
        public static ATelemetryManager Instance;

        void Awake()
        {
            Instance = this;
        }

        public void OnPlayerCreated(APlayer player)
        {
            throw new NotImplementedException("unwritten: ATelemetryManager.OnPlayerCreated");
        }

        public void OnTechCompleted(ACard techCard, bool isAge, bool isForced)
        {
            throw new NotImplementedException("unwritten: ATelemetryManager.OnTechCompleted");
        }

        public void OnSocialFabric(string socialFabricID, float value)
        {
            throw new NotImplementedException("unwritten: ATelemetryManager.OnSocialFabric");
        }

        public void OnTakePlayerSnapshot(APlayer player)
        {
            throw new NotImplementedException("unwritten: ATelemetryManager.OnTakePlayerSnapshot");
        }

        public void OnProductionComplete(AEntityInfo entityInfo, float cost)
        {
            throw new NotImplementedException("unwritten: ATelemetryManager.OnProductionComplete");
        }
    }
}
