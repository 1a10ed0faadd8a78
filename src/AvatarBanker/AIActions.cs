namespace AvatarBanker
{
    /// <summary>
    /// What a computer banker is doing: collecting coins, walking to a bank to
    /// dump its debt, dumping it, or heading for a bail out.
    /// </summary>
    public enum AIActions
    {
        Idle = 0,
        Collect,
        Dump,
        Dumping,
        BailOut,
    }
}
