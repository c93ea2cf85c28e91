using System;
using System.Collections.Generic;

namespace Telvonex.MediaEngine.Services.DisplayAdapter
{
    /// <summary>
    /// Lists the display adapters that can decode and render streams.
    /// </summary>
    public interface IDisplayAdapterService : IDisposable
    {
        bool IsUsingBasicRenderDriver { get; }

        IEnumerable<DisplayAdapterInformation> GetDisplayAdapterInformation();
    }
}
