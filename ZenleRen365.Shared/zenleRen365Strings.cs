namespace ZenleRen365.Shared
{
    /// <summary>
    /// Marker type of IStringLocalizer&lt;zenleRen365Strings&gt;. No resource file ships, so the
    /// localizer shows each key.
    /// </summary>
    public class zenleRen365Strings
    {
    }
}
