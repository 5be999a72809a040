namespace ZenleRen365.Shared
{
    /// <summary>
    /// Constants shared by the components.
    /// </summary>
    public static class ZenleRenConstants
    {
    }
}
