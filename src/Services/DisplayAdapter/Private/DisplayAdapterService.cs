/*
 * Wraps a native display adapter information provider that is created with the service. It exposes
 * whether the basic render driver is in use and a list of adapters. Once disposed, the provider is
 * released and set to null, and both members then throw ObjectDisposedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MediaEngine_Intermediate_DisplayAdapterInformation =
Telvonex.MediaEngine.Intermediate.DisplayAdapterInformation;

namespace Telvonex.MediaEngine.Services.DisplayAdapter.Private
{
    internal class DisplayAdapterService : IDisplayAdapterService
    {
        /// <summary>
        /// Throws ObjectDisposedException after Dispose. Otherwise the provider is queried on every
        /// read.
        /// </summary>
        public bool IsUsingBasicRenderDriver
        {
            get
            {
                if (displayAdapterProvider == null)
                {
                    throw new ObjectDisposedException(GetType().FullName);
                }

                return displayAdapterProvider.IsUsingBasicRenderDriver();
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        public IEnumerable<DisplayAdapterInformation> GetDisplayAdapterInformation()
        {
            if (displayAdapterProvider == null)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            // ToList builds the whole list before returning. Each entry copies the device id,
            // index and description into a public DisplayAdapterInformation.
            return displayAdapterProvider.GetDisplayAdapterInformation()
                .Select(element => new DisplayAdapterInformation(element.DeviceId, element.DeviceIndex, element.DeviceDescription))
                .ToList();
        }

        private MediaEngine_Intermediate_DisplayAdapterInformation.DisplayAdapterInformationProvider displayAdapterProvider = new MediaEngine_Intermediate_DisplayAdapterInformation.DisplayAdapterInformationProvider();

        /// <summary>
        /// Calling this more than once is harmless, because the null check skips every call after
        /// the first. The disposing flag is not consulted.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (displayAdapterProvider == null)
            {
                return;
            }

            displayAdapterProvider.Dispose();
            // Clearing the field is what later calls use to detect disposal.
            displayAdapterProvider = null;
        }
    }
}
