/*
 * Represents one unit in the combat replay and keeps its health, command, dead and routed flags in
 * step with the capture. SetProxy binds the proxy, picks its battlefield positioning and sets up
 * the display. CreateFormationAndPortrait then builds the formation, sized by the health fraction,
 * and the portrait. During playback, UpdateProxy takes round snapshots and ApplyCaptureEvent takes
 * single events. Both go through SetHealthAndCommand, which also updates the display markers and
 * the formation. LastEventID records the event ID of the last change, with cIgnoredEventID used
 * for resets.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ElveNo
{
    /// <summary>
    /// A unit shown in the combat viewer: its formation, portrait and combat proxy. The proxy's
    /// health and command are followed event by event while a combat is replayed.
    /// </summary>
    public class ACombatViewerUnit : MonoBehaviour
    {
        public static string cDefaultAttackBegunSoundName = "DefaultAttackBegunSoundName";
        public static string cDefaultAttackOverSoundName = "DefaultAttackOverSoundName";

        public AUnitFormation Formation;
        public int CopyIndex;
        public ACombatViewerSide ParentSide;
        public float DefAttackAnimSeconds;
        public GameObject TargetingPrefab;
        public GameObject DamageFlyoffPrefab;
        public Sprite DamageTakenSprite;
        public float SlotColOffset;
        public bool IsWall;
        public ABattlefieldPositioning Positioning;
        public ACombatProxy UnitProxy;

        // Members a full-health unit shows in its formation
        public int DefaultMemberCount = 4;

        public bool IsAttacker;
        public int DebugLevel;
        public ACombatProxyStaticData StaticData;
        public ACombatUnitDisplay Display;
        public GameObject Portrait;
        public int SlotColumn;
        public int SlotRow;
        public float Health;
        public float Command;
        public bool IsDead;
        public bool IsRouted;
        public bool IsComplete;
        /// <summary>
        /// Starts as the ignored event ID until a snapshot or event sets it.
        /// </summary>
        public int LastEventID = AUnitFormation.cIgnoredEventID;

        public void PlaySoundEvent(string soundEventName, float startDelaySeconds, bool p2)
        {
            if (ASoundManager.Instance == null || string.IsNullOrEmpty(soundEventName))
            {
                return;
            }
            // A positive delay queues the sound on the manager; zero or less plays it at once.
            if (startDelaySeconds > 0f)
            {
                ASoundManager.Instance.AddDelayedPlaySound(soundEventName, startDelaySeconds);
            }
            else
            {
                ASoundManager.Instance.PlaySoundForEvent(soundEventName);
            }
        }

        public void Cleanup()
        {
            // Both fields are set to null after Destroy, so a later CreateFormationAndPortrait
            // builds new ones.
            if (Formation != null)
            {
                Destroy(Formation.gameObject);
                Formation = null;
            }
            if (Portrait != null)
            {
                Destroy(Portrait);
                Portrait = null;
            }
        }

        /// <summary>
        /// Takes the unit's state from its proxy at a round start.
        /// </summary>
        public void UpdateProxy(ACombatProxy unitProxy, bool isFirstRound, int eventID)
        {
            UnitProxy = unitProxy;
            LastEventID = eventID;
            // Missing stats read as 0, which marks the unit both dead and routed.
            SetHealthAndCommand(unitProxy.GetData(AEntityCharacter.cStatHealth, 0f), unitProxy.GetData(AEntityCharacter.cStatCommand, 0f));
            if (Display != null)
            {
                Display.UpdateProxy(unitProxy);
            }
        }

        public void SetProxy(ACombatProxy unitProxy, bool isAttacker, int debugLevel, ACombatProxyStaticData unitStaticData)
        {
            UnitProxy = unitProxy;
            IsAttacker = isAttacker;
            DebugLevel = debugLevel;
            StaticData = unitStaticData;
            // Tile proxies are walls; IsWall later gives the formation one member that can open.
            IsWall = (unitProxy.ProxyType == ACombatProxyType.Proxy_Tile);
            Positioning = GetPositioning(unitProxy);
            Display = GetComponent<ACombatUnitDisplay>();
            if (Display != null)
            {
                Display.SafeSetup();
                // The proxy is handed to the display only when the display has a portrait.
                if (Display.Portrait != null)
                {
                    Display.SetProxy(unitProxy, isAttacker);
                }
            }
        }

        // Walls for tiles, air units in the air, ranged units behind the line
        public static ABattlefieldPositioning GetPositioning(ACombatProxy unitProxy)
        {
            // Checks run in order: a tile is always a wall slot, an unknown type falls back to the
            // line, and the air layer wins over the Ranged tag, so a ranged air unit goes to the
            // air slot.
            if (unitProxy.ProxyType == ACombatProxyType.Proxy_Tile)
            {
                return ABattlefieldPositioning.BP_WallSlot;
            }
            AEntityInfo info = AEntityInfoManager.Instance != null ? AEntityInfoManager.Instance.Get(unitProxy.EntityTypeInfo) : null;
            if (info == null)
            {
                return ABattlefieldPositioning.BP_LineSlot;
            }
            if (info.UnitLayer == AGame.cUnitLayerAir)
            {
                return ABattlefieldPositioning.BP_AirCombatSlot;
            }
            if (info.HasTag("Ranged"))
            {
                return ABattlefieldPositioning.BP_RangedSlot;
            }
            return ABattlefieldPositioning.BP_LineSlot;
        }

        public void CreateFormationAndPortrait(GameObject portraitsAnchor)
        {
            // The formation is made once; later calls only refresh its health fraction and
            // members.
            if (Formation == null)
            {
                GameObject formationObj = new GameObject("Formation");
                formationObj.transform.SetParent(transform);
                Formation = formationObj.AddComponent<AUnitFormation>();
                Formation.MemberModelData = new AUnitMemberModel { MemberCount = IsWall ? 1 : DefaultMemberCount, CanOpen = IsWall };
            }
            float max = UnitProxy.GetData(AEntityCharacter.cStatHealth + AGameData.cCapMax, 0f);
            float health = UnitProxy.GetData(AEntityCharacter.cStatHealth, 0f);
            // Health over max, clamped to 0..1; 30 of 40 gives 0.75. With no max recorded, any
            // positive health counts as full.
            Formation.HealthFrac = max > 0f ? Mathf.Clamp01(health / max) : (health > 0f ? 1f : 0f);
            Formation.UpdateMembers();

            // The portrait is made only once, and only when the side supplies a prefab.
            if (Portrait == null && portraitsAnchor != null && ParentSide != null && ParentSide.PortraitPrefab != null)
            {
                Portrait = Instantiate(ParentSide.PortraitPrefab, portraitsAnchor.transform);
            }
        }

        /// <summary>
        /// Plays one recorded event: as the target the unit takes the event's damage (health and
        /// command after the event), as the source it attacks.
        /// </summary>
        public void ApplyCaptureEvent(ACombatCaptureEvent evt, bool asTarget, int eventID)
        {
            LastEventID = eventID;
            // As the source the unit only plays the attack sound; its stats change only through
            // events where it is the target.
            if (!asTarget)
            {
                PlaySoundEvent(ASoundManager.cFXCombatAttack, 0f, false);
                return;
            }
            if (evt.EventType == ACombatCaptureEventType.CCE_Death)
            {
                // A death zeroes health but keeps the current command, so the unit shows as dead
                // without being routed unless its command was already at zero.
                SetHealthAndCommand(0f, Command);
                return;
            }
            SetHealthAndCommand(evt.GetParam(ACombatCapture.cParamPostEventHealth), evt.GetParam(ACombatCapture.cParamPostEventOrg));
            if (Display != null && DamageFlyoffPrefab != null)
            {
                // Flyoffs show the event's health and command damage, not the values after the
                // event.
                Display.ShowDamageFlyoffs(DamageFlyoffPrefab, evt.GetParam(ACombatCapture.cParamHealthDamage), evt.GetParam(ACombatCapture.cParamOrgDamage));
            }
        }

        private void SetHealthAndCommand(float health, float command)
        {
            Health = health;
            Command = command;
            // Zero or below counts: health 0 means dead and command 0 means routed.
            IsDead = (health <= 0f);
            IsRouted = (command <= 0f);
            // The card's dead and routed markers follow each event
            if (Display != null)
            {
                Display.SetIsDead(IsDead);
                Display.SetIsRouted(IsRouted);
            }
            if (Formation != null && UnitProxy != null)
            {
                float max = UnitProxy.GetData(AEntityCharacter.cStatHealth + AGameData.cCapMax, 0f);
                Formation.HealthFrac = max > 0f ? Mathf.Clamp01(health / max) : (health > 0f ? 1f : 0f);
                // Members are rebuilt only when the formation reports that the new fraction needs
                // it.
                if (Formation.MembersNeedsUpdating())
                {
                    Formation.UpdateMembers();
                }
            }
        }

        // Size for placement order: the unit's max health
        public float GetSize()
        {
            // Without a proxy the size is 0.
            return UnitProxy != null ? UnitProxy.GetData(AEntityCharacter.cStatHealth + AGameData.cCapMax, 0f) : 0f;
        }

        public void CombatComplete()
        {
            IsComplete = true;
            if (Formation != null)
            {
                Formation.SetOutlineEnabled(false);
            }
        }

        /// <summary>
        /// Back to the state at the start of the given (first) round, for a replay.
        /// </summary>
        public void ResetBattlefield(ACombatCaptureRound round)
        {
            IsComplete = false;
            // Only the first proxy with this unit's ID is applied; a round without it leaves
            // health and command as they were, though IsComplete is still cleared.
            foreach (ACombatProxy proxy in round.Proxies)
            {
                if (UnitProxy != null && proxy.ID == UnitProxy.ID)
                {
                    // The ignored event ID marks the reset state as not coming from any event.
                    UpdateProxy(proxy, true, AUnitFormation.cIgnoredEventID);
                    return;
                }
            }
        }
    }
}
