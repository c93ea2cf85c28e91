namespace Telvonex.MediaEngine.Dewarp.Data
{
    /// <summary>
    /// How a fisheye camera is mounted.
    /// </summary>
    public enum TiltOrientation
    {
        Unknown,
        Wall,
        Ceiling,
        Desk
    }
}
