/*
 * Pairs a PlayerAIAttributeType with a float weight for AI evaluation.
 */
namespace ElveNo {
    public struct AIAttributeEvaluationWeight
    {
        public PlayerAIAttributeType AttributeType;
        public float Weight;
    }
}
