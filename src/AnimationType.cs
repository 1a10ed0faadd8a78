namespace AvatarBanker
{
    /// <summary>
    /// What an AvatarDude is playing. The numbers matter to AvatarDude.Update:
    /// 0-3 index IdleAnimations (PlayRandomIdle picks 0-2; 2 and 3 have no
    /// name), custom animation i is (AnimationType)(i + 4), so Walk and Run are
    /// 4 and 5, and the win screens take anything up to Run (5) as "not yet
    /// celebrating or commiserating".
    /// </summary>
    public enum AnimationType
    {
        Idle = 0,
        Idle1 = 1,

        // Custom animations: CustomAnimations[0] and [1].
        Walk = 4,
        Run = 5,

        /// <summary>
        /// Faint is 6. AvatarDude.Update handles each value from here by name, not by subtracting
        /// 4.
        /// </summary>
        Faint,
        Laugh,
        Laugh1,
        Wave,
        Clap,
        Celebrate1,
        Celebrate2,
        Celebrate3,
        Commiserate1,
        Commiserate2,
        Commiserate3,
    }
}
