namespace AvatarBanker
{
    /// <summary>
    /// The controller button layout. There is only the default layout, so there is
    /// nothing to set up yet; the ScreenManager calls Initialize when it starts.
    /// </summary>
    public class ButtonConfig
    {
        /// <summary>
        /// Left empty, since the default layout needs no setup.
        /// </summary>
        public void Initialize()
        {
        }
    }
}
