namespace Telvonex.MediaEngine.Services.DisplayAdapter
{
    /// <summary>
    /// Describes one display adapter; a stream names the one that decodes it.
    /// </summary>
    public class DisplayAdapterInformation
    {
        public DisplayAdapterInformation(int deviceId, int deviceIndex, string deviceDescription)
        {
            this.DeviceId = deviceId;
            this.DeviceIndex = deviceIndex;
            this.DeviceDescription = deviceDescription;
        }

        public int DeviceId { get; }

        public int DeviceIndex { get; }

        public string DeviceDescription { get; }
    }
}
