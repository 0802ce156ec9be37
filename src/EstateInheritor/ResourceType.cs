namespace EstateInheritor
{
    /// <summary>
    /// What the estate counts; each ResourceView shows one.
    /// </summary>
    public enum ResourceType
    {
        Money
    }
}
