/*
 * Drives a unit portrait's health and organization meters, its dead and fleeing icons and optional
 * Animator parameters. Damage updates fire a trigger and then refresh both meters through the
 * ASimpleDisplayElement on each meter object; status updates toggle icons and matching bool
 * parameters, with death hiding the flee icon. Tooltip and formation highlight are passed to
 * sibling components when they are present.
 */
using UnityEngine;

namespace ElveNo
{
    public class ACombatUnitPortrait : ASimpleDisplayElement
    {
        public GameObject HealthMeter;
        public GameObject OrganizationMeter;
        
        /// <summary>
        /// An empty name skips the Animator for that parameter; the same holds for the two bool
        /// parameters below.
        /// </summary>
        public string TakeDamageTriggerAnimParam = "";
        public string IsRoutedBoolAnimParam = "";
        public string IsDeadBoolAnimParam = "";
        public GameObject RankIcon;
        public GameObject FleeIcon;
        public GameObject DeadIcon;
        public GameObject ModifiersAnchor;

        public void UpdateFromDamage(float healthFraction, float orgFraction, bool forceImmediate)
        {
            // The trigger fires before the meters change, even when the fractions are unchanged.
            if (!string.IsNullOrEmpty(TakeDamageTriggerAnimParam))
            {
                Animator animator = GetComponent<Animator>();
                if (animator != null)
                {
                    animator.SetTrigger(TakeDamageTriggerAnimParam);
                }
            }

            UpdateHealthAndOrg(healthFraction,orgFraction, forceImmediate);
        }

        public void SetStatus(bool isDead, bool isRouted)
        {
            SetIsDead(isDead);
            SetIsRouted(isRouted);
            // Routed is applied before this check, so a dead unit never keeps the flee icon shown,
            // even when isRouted is true.
            if (isDead)
            {
                if (FleeIcon.activeSelf)
                {
                    FleeIcon.SetActive(false);
                }
            }
        }
        
        protected void SetIsRouted(bool isRouted)
        {
            FleeIcon.SetActive(isRouted);

            if (!string.IsNullOrEmpty(IsRoutedBoolAnimParam))
            {
                Animator animator = GetComponent<Animator>();
                if (animator != null)
                {
                    animator.SetBool(IsRoutedBoolAnimParam,isRouted);
                }
            }
        }

        protected void SetIsDead(bool isDead)
        {
            DeadIcon.SetActive(isDead);
            if (!string.IsNullOrEmpty(IsDeadBoolAnimParam))
            {
                Animator animator = GetComponent<Animator>();
                if (animator != null)
                {
                    animator.SetBool(IsDeadBoolAnimParam,isDead);
                }
            }
        }

        // vals are/must be both from 0-1
        public void UpdateHealthAndOrg(float healthFraction, float orgFraction, bool forceImmediate)
        {
            if (HealthMeter != null)
            {
                ASimpleDisplayElement hge = HealthMeter.GetComponent<ASimpleDisplayElement>();
                if (hge != null)
                {
                    hge.SetFillMeterFrac(healthFraction,false,forceImmediate);
                }
            }

            if (OrganizationMeter != null)
            {
                ASimpleDisplayElement oge = OrganizationMeter.GetComponent<ASimpleDisplayElement>();
                if (oge != null)
                {
                    oge.SetFillMeterFrac(orgFraction, false, forceImmediate);
                }
                else
                {
                    // If the organization meter object has no ASimpleDisplayElement, the
                    // portrait's own fill is used instead, with its second argument true; the
                    // health meter has no such fallback.
                    SetFillMeterFrac(orgFraction,true,forceImmediate);
                }
            }
        }

        public void SetTooltip(string tooltipText)
        {
            ATooltip at = GetComponent<ATooltip>();
            // The Unity object bool check treats a missing component as false, so the tooltip is
            // set only when an ATooltip exists.
            if (at)
            {
                at.RawText = tooltipText;        
            }
        }

        public void SetUnitHighlight(AUnitFormation unitFormation)
        {
            AUnitHighlight auh = GetComponent<AUnitHighlight>();
            if (auh != null)
            {
                auh.SetUnitFormation(unitFormation);
            }
        }
    }
}
