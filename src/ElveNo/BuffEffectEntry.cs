using System;

namespace ElveNo
{
    [System.Serializable]
    public class BuffEffectEntry  // This is a structure that holds modifiers for build effects,
    {
        /// <summary>
        /// Free-form key; how it's interpreted depends on ModifierType.
        /// </summary>
        public string Key; // This can be anything from specific resources to production queues to the name of a variable to modify in the Game.cs
        /// <summary>
        /// Signed; negative values subtract.
        /// </summary>
        public float Modifier; // amount to change, negative for subtract
        public GameDataModifierType ModifierType; // the kind of effect this is
        public bool DisplayAsPercentage;
        /// <summary>
        /// Copy constructor; every field is a value or an immutable string, so the copy is
        /// independent.
        /// </summary>
        public BuffEffectEntry(BuffEffectEntry copyFrom)
        {
            Key = copyFrom.Key;
            Modifier = copyFrom.Modifier;
            ModifierType = copyFrom.ModifierType;
            DisplayAsPercentage = copyFrom.DisplayAsPercentage;
        }
        /// <summary>
        /// Needed for serialization, which requires a parameterless constructor.
        /// </summary>
        public BuffEffectEntry()
        {

        }
    }
}
