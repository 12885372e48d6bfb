namespace ElveNo
{
    /// <summary>
    /// Receives the changed key with its old and new values; the listener must check whether the
    /// key is one it cares about.
    /// </summary>
    public delegate void GameDataValueChangeDelegate(string changedKey, float oldVal, float currVal);//no base class event param! it's the dice listener's job to see if the dice scoped value matches any obj
}
