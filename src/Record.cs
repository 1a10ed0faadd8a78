namespace AvatarBanker
{
    /// <summary>
    /// A player's stats record. LoginScreen only creates one, so it holds nothing yet.
    /// </summary>
    public class Record
    {
    }
}
