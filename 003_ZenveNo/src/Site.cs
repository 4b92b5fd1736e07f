namespace ZenveNo
{
    /// <summary>
    /// The marketplace site whose currency history prices are shown in (Setting.SelectedSite).
    /// </summary>
    public enum Site
    {
        Russian,
        English,
        China
    }
}
