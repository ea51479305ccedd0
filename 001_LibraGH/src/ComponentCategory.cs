namespace LibraGH
{
    /// <summary>
    /// The sub-categories of the plug-in's tab that the components sit in.
    /// </summary>
    public enum ComponentCategory
    {
        Domain,
        Transform
    }
}
