using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using PRILALIO.SDK.Contracts.Service.Telemetry;
using PRILALIO.SDK.Contracts.Service.Telemetry.Models;

namespace ElveNo
{
    /// <summary>
    /// Sends game telemetry events (through the publisher SDK). Nothing is sent unless the game is
    /// valid for telemetry (no cheats) and the SDK is logged in with telemetry enabled.
    /// </summary>
    public class ATelemetryManager : MonoBehaviour
    {
        public static ATelemetryManager Instance;

        /// <summary>
        /// The SDK's telemetry service, handed over once the SDK is set up; null while offline.
        /// </summary>
        public ITelemetryService Telemetry;

        void Awake()
        {
            Instance = this;
            // The SDK is set up with the main menu, before the game world wakes
            if (Telemetry == null && AParadoxSDKManager.Instance != null && AParadoxSDKManager.Instance.SDKContext != null)
            {
                Telemetry = AParadoxSDKManager.Instance.SDKContext.Telemetry;
            }
        }

        public bool CanSend()
        {
            if (AGame.Instance == null || !AGame.Instance.GameIsValidForTelemetry)
            {
                return false;
            }
            if (AParadoxSDKManager.Instance == null || !AParadoxSDKManager.Instance.IsLoggedIn)
            {
                return false;
            }
            return Telemetry != null && Telemetry.IsEnabled;
        }

        /// <summary>
        /// One event named after its type, with the turn and the given key/value pairs.
        /// </summary>
        protected void Send(AGameTelemetryType eventType, params string[] keyValues)
        {
            if (!CanSend())
            {
                return;
            }
            KeyValueEvent ev = new KeyValueEvent();
            ev.Name = eventType.ToString();
            ev.KeyValues = new List<KeyValuePair<string, string>>();
            ev.KeyValues.Add(new KeyValuePair<string, string>("GameID", AGame.Instance.GameID));
            ev.KeyValues.Add(new KeyValuePair<string, string>("Turn", AGame.Instance.TurnCount.ToString(CultureInfo.InvariantCulture)));
            for (int i = 0; i + 1 < keyValues.Length; i += 2)
            {
                ev.KeyValues.Add(new KeyValuePair<string, string>(keyValues[i], keyValues[i + 1] ?? ""));
            }
            Telemetry.Send(ev);
        }

        protected static string Num(float val)
        {
            return val.ToString(CultureInfo.InvariantCulture);
        }

        public void OnPlayerCreated(APlayer player)
        {
            Send(AGameTelemetryType.GTT_PLAYERCREATE, "Player", player.PlayerNum.ToString(CultureInfo.InvariantCulture),
                "PlayerType", player.PlayerType.ToString(), "Nation", player.GetNationID());
        }

        public void OnTechCompleted(ACard techCard, bool isAge, bool isForced)
        {
            Send(AGameTelemetryType.GTT_TECH, "Tech", techCard.ID, "IsAge", isAge.ToString(), "IsForced", isForced.ToString());
        }

        public void OnSocialFabric(string socialFabricID, float value)
        {
            Send(AGameTelemetryType.GTT_SOCIALFABRIC, "SocialFabric", socialFabricID, "Value", Num(value));
        }

        /// <summary>
        /// The player's tracked resources at this turn.
        /// </summary>
        public void OnTakePlayerSnapshot(APlayer player)
        {
            if (!CanSend())
            {
                return;
            }
            AGameData gd = player.GetComponent<AGameData>();
            List<string> keyValues = new List<string>();
            keyValues.Add("Player");
            keyValues.Add(player.PlayerNum.ToString(CultureInfo.InvariantCulture));
            foreach (string resKey in AGame.Instance.TrackedResources)
            {
                keyValues.Add(resKey);
                keyValues.Add(Num(gd.GetFloatValue(resKey)));
            }
            Send(AGameTelemetryType.GTT_PLAYERSNAPSHOT, keyValues.ToArray());
        }

        public void OnProductionComplete(AEntityInfo entityInfo, float cost)
        {
            Send(AGameTelemetryType.GTT_PRODCOMPLETE, "Entity", entityInfo.ID, "Cost", Num(cost));
        }
    }
}
