using System;
using System.Collections.Generic;

namespace ElveNo
{
    /// <summary>
    /// One round of a combat capture: the events in order and the unit proxies at round start.
    /// </summary>
    [Serializable]
    public class ACombatCaptureRound
    {
        public List<ACombatCaptureEvent> Events = new List<ACombatCaptureEvent>();
        public List<ACombatProxy> Proxies = new List<ACombatProxy>();

        // Game data copied into each unit proxy at round start
        public static string[] cProxyDataKeys = new string[]
        {
            AEntityCharacter.cStatHealth,
            AEntityCharacter.cStatHealth + AGameData.cCapMax,
            AEntityCharacter.cStatCommand,
            AEntityCharacter.cStatCommand + AGameData.cCapMax,
            ACombatManager.cStatAttack,
            ACombatManager.cStatDefense,
            ACombatManager.cStatTactics,
            AEntityCharacter.cStatTargetPriority,
            AEntityCharacter.cStatPromotionLevel,
        };

        /// <summary>
        /// Adds a unit proxy per unit with its combat stats as they stand now. With a static data
        /// dictionary (first round only) each unit's combat modifiers and the buffs on its combat
        /// stats are recorded there too, under its proxy ID.
        /// </summary>
        public void CaptureRoundStartSnapshot(List<AEntityCharacter> units, Dictionary<string, ACombatProxyStaticData> staticDataDict)
        {
            foreach (AEntityCharacter unit in units)
            {
                AGameData data = unit.GetComponent<AGameData>();
                ACombatProxy proxy = new ACombatProxy();
                proxy.ProxyType = ACombatProxyType.Proxy_Unit;
                proxy.PlayerNum = unit.PlayerNum;
                proxy.EntityTypeInfo = unit.TypeID;
                proxy.ID = ACombatCapture.GetUnitProxyID(unit);
                if (data != null)
                {
                    foreach (string key in cProxyDataKeys)
                    {
                        proxy.Data.Add(new ACombatProxyDataEntry { Key = key, Val = data.GetFloatValue(key) });
                    }
                }
                Proxies.Add(proxy);

                if (staticDataDict != null && !staticDataDict.ContainsKey(proxy.ID))
                {
                    ACombatProxyStaticData staticData = new ACombatProxyStaticData();
                    staticData.Modifiers = new List<ACombatModifierProxy>();
                    foreach (ACombatModifier modifier in unit.GetAllCombatModifiers())
                    {
                        staticData.Modifiers.Add(new ACombatModifierProxy(modifier));
                    }
                    staticData.Buffs = new List<ABuffProxy>();
                    if (data != null)
                    {
                        foreach (string key in new string[] { ACombatManager.cStatAttack, ACombatManager.cStatDefense, AEntityCharacter.cStatHealth, AEntityCharacter.cStatCommand })
                        {
                            foreach (ABuff buff in data.FindBuffsForKey(key))
                            {
                                if (!staticData.Buffs.Exists(b => b.BuffID == buff.ID))
                                {
                                    staticData.Buffs.Add(new ABuffProxy(buff));
                                }
                            }
                        }
                    }
                    staticDataDict.Add(proxy.ID, staticData);
                }
            }
        }

        /// <summary>
        /// The proxy whose ID is the unit's proxy ID, or null.
        /// </summary>
        public ACombatProxy GetProxy(AEntityCharacter unit)
        {
            string proxyID = ACombatCapture.GetUnitProxyID(unit);
            foreach (ACombatProxy proxy in Proxies)
            {
                if (proxy.ID == proxyID)
                {
                    return proxy;
                }
            }
            return null;
        }

        /// <summary>
        /// A deep copy: events and proxies (with their data entries) are copied.
        /// </summary>
        public ACombatCaptureRound CreateCopy()
        {
            ACombatCaptureRound copy = new ACombatCaptureRound();
            foreach (ACombatCaptureEvent evt in Events)
            {
                copy.Events.Add(evt.CreateCopy());
            }
            foreach (ACombatProxy proxy in Proxies)
            {
                ACombatProxy proxyCopy = new ACombatProxy
                {
                    ProxyType = proxy.ProxyType,
                    PlayerNum = proxy.PlayerNum,
                    EntityTypeInfo = proxy.EntityTypeInfo,
                    ID = proxy.ID
                };
                foreach (ACombatProxyDataEntry entry in proxy.Data)
                {
                    proxyCopy.Data.Add(new ACombatProxyDataEntry { Key = entry.Key, Val = entry.Val });
                }
                copy.Proxies.Add(proxyCopy);
            }
            return copy;
        }
    }
}
