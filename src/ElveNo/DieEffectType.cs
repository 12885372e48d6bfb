namespace ElveNo
{
    /// <summary>
    /// Extra result shown on a die.
    /// </summary>
    public enum DieEffectType
    {
        /// <summary>
        /// No extra result.
        /// </summary>
        DE_None,
        DE_Resisted,//resisted harmful effect
        DE_EnemyTrigger,//triggered some effect that harms enemies
        
    }
}
