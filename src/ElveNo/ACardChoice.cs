/*
 * One card choice: its effects, its requirements, a tooltip header key and an identifier.
 */
using System.Collections.Generic;

namespace ElveNo
{
    public class ACardChoice
    {
        public bool CompactTooltipEffects;
        public List<ACardEffect> Effects = new List<ACardEffect>();
        public List<ACardRequirement> Requirements = new List<ACardRequirement>();

        public string ChoiceID;
        public string TooltipHeaderKey;
    }
}
