namespace AvatarBanker
{
    /// <summary>
    /// What a computer banker is doing: collecting coins, walking to a bank to
    /// dump its debt, dumping it, or heading for a bail out.
    /// </summary>
    public enum AIActions
    {
        Idle = 0,
        /// <summary>An idle banker collects: AvatarDude starts Idle, and ABPlayGame's AI collects in Collect.</summary>
        Collect = Idle,
        /// <summary>
        /// Collect shares 0 with Idle, so Dump is 1 and a default-valued action means collecting.
        /// </summary>
        Dump,
        Dumping,
        BailOut,
    }
}
