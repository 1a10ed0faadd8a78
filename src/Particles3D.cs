namespace AvatarBanker
{
    /// <summary>
    /// A 3D particle system. The screens that hold one (SniperScreen, MassageScreen,
    /// WinScreenRare) only create it, so it has nothing in it yet.
    /// </summary>
    public class Particles3D
    {
    }
}
