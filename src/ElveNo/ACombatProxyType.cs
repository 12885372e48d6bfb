namespace ElveNo
{
    /// <summary>
    /// What a combat proxy stands for.
    /// </summary>
    public enum ACombatProxyType
    {
        Proxy_Unit,
        Proxy_Tile,
    }
}
