/*
 * Shows one combat unit's portrait, health and organization meters, death and rout markers, a
 * timed overlay sprite, damage number flyoffs and arrow-like effects that travel to another unit.
 * SetProxy fixes the portrait and which side the unit is on, and UpdateProxy turns the proxy's
 * stats into meter fractions and status flags. Targeting effects are queued with a spawn time and
 * released by Update once Time.fixedTime reaches it. GetCenter mirrors horizontally for the
 * non-attacking side, so flyoffs and effect start and end points sit toward the inner edge of each
 * panel.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace ElveNo
{
    public class ACombatUnitDisplay : MonoBehaviour
    {
        /// <summary>
        /// Order must match cMeterHealth and cMeterOrg: slot 0 is health, slot 1 is organization.
        /// </summary>
        public List<GameObject> Meters = new List<GameObject>();
        public GameObject Portrait;
        public GameObject Overlay;
        public float ClearOverlayTime;

        /// <summary>
        /// Live flyoff objects, kept so a new damage burst can remove the previous numbers.
        /// </summary>
        private List<GameObject> Flyoffs = new List<GameObject>();
        private List<Tweener> FlyoffTweens = new List<Tweener>();
        public GameObject ShowIsDead;
        public GameObject ShowIsRouted;

        // meter indices
        public static int cMeterHealth = 0;
        public static int cMeterOrg = 1;

        private bool HasBeenSetup;
        /// <summary>
        /// Set by SetProxy; false mirrors GetCenter's x offsets to the other side.
        /// </summary>
        private bool IsAttacker;
        /// <summary>
        /// Queued effects waiting for their SpawnTime; filled by SpawnTargetingArrowAtTime and
        /// drained by Update.
        /// </summary>
        private List<ACombatDelayedEffect> DelayedEffects = new List<ACombatDelayedEffect>();

        void Update()
        {
            ALogger.LogSpamStatus("UPDATE BEGIN ACombatUnitDisplay");
            float t = Time.fixedTime;
            // After the reset to 0 this stays true every frame, so the overlay stays hidden until
            // ShowOverlaySprite sets a future time.
            if (t > ClearOverlayTime)
            {
                Overlay.SetActive(false);
                ClearOverlayTime = 0;
            }

            if (DelayedEffects.Count > 0)
            {
                // Spawned entries are collected and removed after the loop, because removing from
                // DelayedEffects while enumerating it would throw.
                List<ACombatDelayedEffect> doomed = new List<ACombatDelayedEffect>();
                foreach (ACombatDelayedEffect de in DelayedEffects)
                {
                    if (t >= de.SpawnTime)
                    {
                        SpawnEffect(de);
                        // The entry is dropped even if SpawnEffect found no parent panel and
                        // spawned nothing.
                        doomed.Add(de);
                    }
                }

                foreach (ACombatDelayedEffect de in doomed)
                {
                    DelayedEffects.Remove(de);
                }
            }

            ALogger.LogSpamStatus("UPDATE END ACombatUnitDisplay");
        }

        public void SafeSetup()
        {
            if (HasBeenSetup)
            {
                return;
            }

            HasBeenSetup = true;
        }

        public void SetProxy(ACombatProxy cp, bool isAttacker)
        {
            // Stored before the entity lookup, so the side is set even when the portrait cannot be
            // loaded.
            IsAttacker = isAttacker;
            AEntityInfo entityInfo = AEntityInfoManager.Instance.Get(cp.EntityTypeInfo);
            if (entityInfo == null)
            {
                ALogger.LogWarningFormat("combat unit display - SetProxy viewer could not find entity info for {0}",cp.EntityTypeInfo);
                return;
            }
            Sprite pSprite = AEntityInfo.LoadPortrait(entityInfo.Portrait);
            Portrait.GetComponent<Image>().sprite = pSprite;            
        }

        public void UpdateProxy(ACombatProxy cp)
        {
            // Zero or less health marks the unit dead, and zero or less command marks it routed;
            // both flags can be on at once.
            float fHealth = cp.GetData(AEntityCharacter.cStatHealth, 0);
            bool isDead = false;
            if (fHealth <= 0)
            {
                isDead = true;
            }
            float fCommand = cp.GetData(AEntityCharacter.cStatCommand, 0);
            bool isRouted = false;
            if (fCommand <= 0)
            {
                isRouted = true;
            }
            SetIsDead(isDead);
            SetIsRouted(isRouted);
            float fMaxHealth = cp.GetData(AEntityCharacter.cStatHealth + AGameData.cCapMax, 0);
            // Meters get current over capped maximum, e.g. 30 health of a 120 maximum gives 0.25.
            float healthMeterVal = fHealth / fMaxHealth;
            float fCommandCapMax = cp.GetData( AEntityCharacter.cStatCommand + AGameData.cCapMax,0 );
            float commandMeterVal = fCommand / fCommandCapMax;
            // Forced immediate, so the bars jump to the new value.
            UpdateMeter(cMeterHealth, healthMeterVal, true);
            UpdateMeter(cMeterOrg, commandMeterVal,true);
        }

        public void InitMeter(int meterIndex, float initVal)
        {
            if (meterIndex < 0 || meterIndex >= Meters.Count)
            {
                ALogger.LogWarningFormat("InitMeter - Invalid meter index {0}",meterIndex);
                return;
            }

            Meters[meterIndex].GetComponent<AMeterBarUI>().DoSetup(initVal);
        }

        public void UpdateMeter(int meterIndex, float meterFrac, bool forceImmediate)
        {
            if (meterIndex < 0 || meterIndex >= Meters.Count)
            {
                ALogger.LogWarningFormat("Invalid meter index {0}", meterIndex);
                return;
            }

            Meters[meterIndex].GetComponent<AMeterBarUI>().UpdateBar(meterFrac, forceImmediate);
        }

        // show a sprite flash
        public void ShowOverlaySprite(Sprite useSprite, float duration)
        {
            Overlay.SetActive(true);
            Overlay.GetComponent<Image>().sprite = useSprite;
            // The overlay is hidden by Update once fixedTime passes this time.
            ClearOverlayTime = Time.fixedTime + duration;
        }

        // show with optional flipping
        public void ShowTargetingEffect(ACombatUnitDisplay targetUnit, GameObject effectPrefab, float duration,
            int repeatCount, float timeGap, bool flip)
        {
            float now = Time.fixedTime;
            // Each repeat is queued timeGap later than the previous one: now 10, gap 0.2 and three
            // repeats queue spawns at 10, 10.2 and 10.4; a count of zero queues nothing.
            for (int i = 0; i < repeatCount; i++)
            {
                float timeOffset = i * timeGap;
                SpawnTargetingArrowAtTime(targetUnit, effectPrefab, flip, duration, now + timeOffset);
            }
        }

        public void SpawnTargetingArrowAtTime(ACombatUnitDisplay targetUnit, GameObject effectPrefab, bool flip,
            float duration, float spawnAtTime)
        {
            ACombatDelayedEffect how = new ACombatDelayedEffect();
            how.Target = targetUnit;
            how.Duration = duration;
            how.SpawnTime = spawnAtTime;
            how.UsePrefab = effectPrefab;
            how.Flip = flip;
            DelayedEffects.Add(how);
        }

        public void SpawnEffect(ACombatDelayedEffect eff)
        {
            GameObject parentObj = AUIManager.Instance.GetCombatViewer().EffectOverlayPanel;
            if (parentObj != null)
            {
                // The effect is parented to the combat viewer's shared overlay panel, not to this
                // unit, so it can cross between the two unit panels.
                GameObject effect = Instantiate(eff.UsePrefab, parentObj.transform);

                // Both ends are unit positions plus their GetCenter offsets, so each end follows
                // the mirroring of its own unit.
                Vector3 beginPos = transform.position + GetCenter();
                Vector3 endPos = (eff.Target.transform.position + eff.Target.GetCenter());
                effect.transform.position = beginPos;

                if (eff.Flip)
                {
                    // A 180 degree turn about Y faces the effect the other way for travel in the
                    // opposite direction.
                    effect.transform.rotation = Quaternion.Euler(0, 180, 0);
                }

                Tweener tween = effect.transform.DOMove(endPos, eff.Duration, false);
                tween.SetEase(Ease.Linear);
                // The effect object is destroyed once it reaches the target.
                tween.OnComplete(() => { Destroy(effect); });
            }
        }

        public void ShowDamageFlyoffs(GameObject usePrefab, float healthDmg, float orgDmg)
        {
            KillAllFlyoffs();
            // Damage is shown rounded to a whole number, e.g. 12.6 shows as "13".
            string useText = string.Format("{0:0}", healthDmg);
            // Equal health and organization damage shows one white number; otherwise red health
            // and blue organization numbers are split diagonally.
            if (healthDmg == orgDmg)
            {
                CreateFlyoff(usePrefab, Vector3.zero, useText, Color.white);
            }
            else
            {
                Vector3 healthPos = new Vector3(-25, 10, 0);
                CreateFlyoff(usePrefab, healthPos, useText, Color.red);
                string orgDmgText = string.Format("{0:0}", orgDmg);
                Vector3 orgPos = new Vector3(25, -10, 0);
                CreateFlyoff(usePrefab, orgPos, orgDmgText, Color.blue);
            }
        }

        public Vector3 GetCenter()
        {
            return GetCenter(Vector3.zero);
        }

        public Vector3 GetCenter(Vector3 offset)
        {
            // Half the rect size is used: sizeDelta (100,80) gives (50,40).
            RectTransform rt = GetComponent<RectTransform>();
            float offx = rt.sizeDelta.x * 0.5f;
            float offy = rt.sizeDelta.y * 0.5f;

            // For the defender both the half-width and the caller's x offset flip: offset (-25,10)
            // gives (25,50) for the attacker and (-25,50) for the defender.
            if (!IsAttacker)
            {
                offx = offx * -1;
                offset.x = offset.x * -1;
            }

            return new Vector3(offx, offy) + offset;
        }

        public void CreateFlyoff(GameObject usePrefab, Vector3 offset, string text, Color useColor)
        {
            GameObject flyoff = Instantiate(usePrefab, transform);
            Vector3 center = GetCenter(offset);
            flyoff.transform.localPosition = center;
            Text ft = flyoff.GetComponent<Text>();
            ft.text = text;
            ft.color = useColor;
            float useTime = 1.0f;
            // Each flyoff rises 60 local units over one second and then removes itself through
            // KillFlyoff.
            Vector3 moveMax = center + new Vector3(0f, 60f, 0f);
            Tweener tween = flyoff.transform.DOLocalMove(moveMax, useTime, false);
            tween.OnComplete(() => { KillFlyoff(flyoff); });
            Flyoffs.Add(flyoff);
            FlyoffTweens.Add(tween);
        }

        private void KillFlyoff(GameObject targetFlyoffObj)
        {
            Flyoffs.Remove(targetFlyoffObj);
            Destroy(targetFlyoffObj);
        }

        private void KillAllFlyoffs()
        {
            // Running tweens are finished first, then remaining flyoff objects are destroyed and
            // both lists emptied.
            foreach (Tweener tween in FlyoffTweens)
            {
                tween.Complete();
            }

            FlyoffTweens.Clear();
            foreach (GameObject obj in Flyoffs)
            {
                Destroy(obj);
            }

            Flyoffs.Clear();
        }
        
        public void TweenShake()
        {
            float mag = 5f;
            float time = 1f;
            // A one second shake of strength 5, vibrato 10 and randomness 90, fading out as it
            // ends.
            transform.DOShakePosition(time, mag, 10, 90f, false, true);
        }

        public void TweenLateralPunch(float dist, float duration)
        {
            Vector3 punchDist = new Vector3(dist, 0, 0);
            // Punch along x only, with two vibrations and almost no elasticity.
            transform.DOPunchPosition(punchDist, duration, 2, 0.01f, false);
        }

        public void SetIsDead(bool v)
        {
            ShowIsDead.SetActive(v);
        }

        public void SetIsRouted(bool v)
        {
            ShowIsRouted.SetActive(v);
        }

        public void UpdateTooltip(string ttt)
        {
            GetComponent<ATooltip>().RawText = ttt;
        }
    }
}
