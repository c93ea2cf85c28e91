/*
 * Tests for the display adapter service from ServiceFactory, which feeds it adapters through a
 * semicolon-separated environment variable. WithAdapters sets that variable for one test and
 * restores it afterwards; the tests check descriptions, indexes and ids of listed adapters, when
 * the basic render driver counts as in use, and behaviour after Dispose.
 */
using System;
using System.Linq;
using Telvonex.MediaEngine.Services;
using Xunit;

namespace Telvonex.MediaEngine.Tests
{
    public class DisplayAdapterServiceTests
    {
        /// <summary>
        /// Must match the variable name the adapter provider reads.
        /// </summary>
        private const string AdaptersSetting = "TELVONEX_DISPLAY_ADAPTERS";

        [Fact]
        public void TheNamedAdapters_ComeBackWithTheirDescriptionIndexAndId()
        {
            WithAdapters("Adapter A;Adapter B", () =>
            {
                using (var service = ServiceFactory.CreateDisplayAdapterService())
                {
                    var adapters = service.GetDisplayAdapterInformation().ToList();

                    Assert.Equal(new[] { "Adapter A", "Adapter B" }, adapters.Select(a => a.DeviceDescription));
                    Assert.Equal(new[] { 0, 1 }, adapters.Select(a => a.DeviceIndex));
                    // Index counts from 0 and id from 1 in list order, so "Adapter B", second,
                    // gets index 1 and id 2.
                    Assert.Equal(new[] { 1, 2 }, adapters.Select(a => a.DeviceId));
                    Assert.False(service.IsUsingBasicRenderDriver);
                }
            });
        }

        [Theory]
        [InlineData(null)]
        [InlineData("Microsoft Basic Render Driver;Adapter A")]
        public void TheBasicRenderDriver_IsInUse_WithNoAdapterOrWhenItComesFirst(string adapters)
        {
            WithAdapters(adapters, () =>
            {
                using (var service = ServiceFactory.CreateDisplayAdapterService())
                {
                    Assert.True(service.IsUsingBasicRenderDriver);
                }
            });
        }

        [Fact]
        public void AfterDispose_BothMembersThrow_AndASecondDisposeDoesNot()
        {
            // Built outside WithAdapters, so the process's current variable applies; only disposal
            // is checked.
            var service = ServiceFactory.CreateDisplayAdapterService();

            service.Dispose();

            Assert.Throws<ObjectDisposedException>(() => service.IsUsingBasicRenderDriver);
            Assert.Throws<ObjectDisposedException>(() => service.GetDisplayAdapterInformation());
            service.Dispose();
        }

        private static void WithAdapters(string adapters, Action test)
        {
            var before = Environment.GetEnvironmentVariable(AdaptersSetting);
            Environment.SetEnvironmentVariable(AdaptersSetting, adapters);
            try
            {
                test();
            }
            finally
            {
                // Restored in finally, so a failing test still leaves the process environment as
                // it found it.
                Environment.SetEnvironmentVariable(AdaptersSetting, before);
            }
        }
    }
}
