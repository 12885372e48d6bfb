/*
 * Loads event triggers as prefabs and, for a given phase, activates the first trigger that returns
 * a target. On activation the selected event and its target are stored and handed to the UI.
 * ApplyEventResult later applies a choice to that stored pair, so it needs an activation to have
 * happened first.
 */
using UnityEngine;
using System.Collections.Generic;


namespace ElveNo {
    public class AGameEventManager : MonoBehaviour
    {
        public static AGameEventManager Instance;

        public List<AGameEventTrigger> Triggers = new List<AGameEventTrigger>();

        public AGameEvent ActiveEvent;
        public IGameEventTargetable ActiveEventTarget;

        private void Start()
        {
            // Instance is set in Start rather than Awake, so it is unavailable to code that runs
            // before this object's Start.
            Instance = this;

            AddInitialTriggers();
        }

        private void Update()
        {

        }

        protected void AddInitialTriggers()
        {
            AddTriggerFromPrefab("CommonRegionTrigger");
        }

        protected void AddTriggerFromPrefab(string prefabName)
        {
            // Prefabs are loaded from an "Events/Triggers" folder under a Resources directory.
            GameObject pfb = Resources.Load(string.Format("Events/Triggers/{0}", prefabName)) as GameObject;
            if(pfb == null)
            {
                ALogger.LogWarningFormat("AddTriggerFromPrefab {0} did not load prefab!", prefabName);
                return;
            }
            AGameEventTrigger trig = pfb.GetComponent<AGameEventTrigger>();
            if (trig == null)
            {
                ALogger.LogWarningFormat("AddTriggerFromPrefab {0} did not have a valid event trigger component!", prefabName);
                return;
            }

            // The component stored is the one on the loaded prefab asset itself; nothing is
            // instantiated.
            Triggers.Add(trig);
        }

        protected void ActivateTrigger(AGameEventTrigger trig, IGameEventTargetable eventTarget)
        {
            ActiveEventTarget = eventTarget;
            AGameEvent gameEvent = trig.SelectEvent();
            ActiveEvent = gameEvent;
            AUIManager.Instance.DisplayEvent(gameEvent, eventTarget);
        }

        public void ApplyEventResult(int choiceIndex)
        {
            ActiveEvent.ApplyEventResult(ActiveEventTarget, choiceIndex);
        }

        public void CheckTriggers(GameEventTriggerPhase checkPhase)
        {
            List<AGameEventTrigger> matchingPhase = new List<AGameEventTrigger>();
            foreach(AGameEventTrigger t in Triggers)
            {
                if(t.TriggerPhase==checkPhase)
                {
                    matchingPhase.Add(t);
                }
            }

            foreach(AGameEventTrigger t in matchingPhase)
            {
                IGameEventTargetable target = null;
                target = t.CheckTrigger();
                if(target != null)
                {
                    ActivateTrigger(t,target);
                    // Returning after the first hit means at most one event starts per call, and
                    // earlier entries in Triggers get the first chance.
                    return;
                }
            }
        }
    }

}
