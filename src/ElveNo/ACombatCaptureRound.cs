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

        public void CaptureRoundStartSnapshot(List<AEntityCharacter> units, Dictionary<string, ACombatProxyStaticData> staticDataDict)
        {
            throw new NotImplementedException("unwritten: ACombatCaptureRound.CaptureRoundStartSnapshot");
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
