// Stand-in for the native display adapter enumeration (a device, not available here): it lists the
// adapters named in the setting TELVONEX_DISPLAY_ADAPTERS, descriptions separated by ';', read at
// each call; each adapter's index and id come from its place in that list. It gives the library's
// own DisplayAdapterInformation.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telvonex.MediaEngine.Intermediate.DisplayAdapterInformation
{
    internal class DisplayAdapterInformationProvider : IDisposable
    {
        public const string AdaptersSetting = "TELVONEX_DISPLAY_ADAPTERS";
        private const string BasicRenderDriver = "Microsoft Basic Render Driver";

        public IEnumerable<Services.DisplayAdapter.DisplayAdapterInformation> GetDisplayAdapterInformation()
        {
            return ReadAdapters().Select((description, index) => new Services.DisplayAdapter.DisplayAdapterInformation(index + 1, index, description)).ToList();
        }

        /// <summary>
        /// True when no adapter is named, or the first is the basic render driver.
        /// </summary>
        public bool IsUsingBasicRenderDriver()
        {
            var adapters = ReadAdapters();
            return adapters.Length == 0 || adapters[0] == BasicRenderDriver;
        }

        /// <summary>
        /// The enumeration holds no native resources here.
        /// </summary>
        public void Dispose()
        {
        }

        private static string[] ReadAdapters()
        {
            return (Environment.GetEnvironmentVariable(AdaptersSetting) ?? string.Empty)
                .Split(';')
                .Select(description => description.Trim())
                .Where(description => description.Length > 0)
                .ToArray();
        }
    }
}
