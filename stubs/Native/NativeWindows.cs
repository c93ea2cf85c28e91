// Stand-in for the native Win32 windows of the media engine (a device, not available here): one
// table of windows by handle that keeps each window's parent, client rectangle, visibility and
// z-order place. Nothing is drawn, so no background colour is kept.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace MediaEngine_Intermediate_WindowHandling
{
    internal class NativeWindow
    {
        public IntPtr Parent;
        public int X;
        public int Y;
        public int Width;
        public int Height;
        public bool IsVisible = true;
        public IntPtr InsertAfter;

        public NativeWindow Copy() => (NativeWindow)this.MemberwiseClone();
    }

    internal static class NativeWindowTable
    {
        private static readonly Dictionary<IntPtr, NativeWindow> Windows = new Dictionary<IntPtr, NativeWindow>();
        private static int lastHandle = 0x10000;

        public static IntPtr Create(IntPtr parent, int x, int y, int width, int height)
        {
            lock (Windows)
            {
                var handle = (IntPtr)(++lastHandle);
                Windows.Add(handle, new NativeWindow { Parent = parent, X = x, Y = y, Width = width, Height = height });
                return handle;
            }
        }

        /// <summary>
        /// Gives a copy of the window, so it can be read outside the lock.
        /// </summary>
        public static bool TryGet(IntPtr handle, out NativeWindow window)
        {
            lock (Windows)
            {
                window = Windows.TryGetValue(handle, out var stored) ? stored.Copy() : null;
                return window != null;
            }
        }

        public static void Update(IntPtr handle, Action<NativeWindow> change)
        {
            lock (Windows)
            {
                if (Windows.TryGetValue(handle, out var window))
                {
                    change(window);
                }
            }
        }

        /// <summary>
        /// Destroys the window and, as Win32 does, its child windows; an unknown handle is ignored.
        /// </summary>
        public static void Destroy(IntPtr handle)
        {
            lock (Windows)
            {
                if (!Windows.Remove(handle))
                {
                    return;
                }

                foreach (var child in new List<IntPtr>(Windows.Keys))
                {
                    if (Windows.TryGetValue(child, out var window) && window.Parent == handle)
                    {
                        Destroy(child);
                    }
                }
            }
        }
    }

    /// <summary>
    /// What the render window and render surface interfaces share: the window calls, and Dispose,
    /// which destroys the windows the interface made.
    /// </summary>
    internal abstract class NativeWindowInterface : IDisposable
    {
        private const uint SWP_NOSIZE = 0x0001;
        private const uint SWP_NOMOVE = 0x0002;

        private readonly List<IntPtr> createdWindows = new List<IntPtr>();

        public static void ShowWindow(IntPtr handle)
        {
            NativeWindowTable.Update(handle, window => window.IsVisible = true);
        }

        public static void HideWindow(IntPtr handle)
        {
            NativeWindowTable.Update(handle, window => window.IsVisible = false);
        }

        public static void SetClientRectangle(IntPtr handle, Point position, Size size)
        {
            NativeWindowTable.Update(handle, window =>
            {
                window.X = (int)position.X;
                window.Y = (int)position.Y;
                window.Width = (int)size.Width;
                window.Height = (int)size.Height;
            });
        }

        public static void SetPosition(IntPtr handle, IntPtr insertAfter, int x, int y, int cx, int cy, uint flags)
        {
            NativeWindowTable.Update(handle, window =>
            {
                if ((flags & SWP_NOMOVE) == 0)
                {
                    window.X = x;
                    window.Y = y;
                }

                if ((flags & SWP_NOSIZE) == 0)
                {
                    window.Width = cx;
                    window.Height = cy;
                }

                window.InsertAfter = insertAfter;
            });
        }

        public static void DestroyWindow(IntPtr handle)
        {
            NativeWindowTable.Destroy(handle);
        }

        public void Dispose()
        {
            lock (this.createdWindows)
            {
                this.createdWindows.ForEach(NativeWindowTable.Destroy);
                this.createdWindows.Clear();
            }
        }

        protected IntPtr Create(IntPtr parent, int x, int y, int width, int height)
        {
            var handle = NativeWindowTable.Create(parent, x, y, width, height);
            lock (this.createdWindows)
            {
                this.createdWindows.Add(handle);
            }

            return handle;
        }
    }

    /// <summary>
    /// Makes the render window, owned by a WPF window.
    /// </summary>
    internal class RenderWindowInterface : NativeWindowInterface
    {
        private readonly IntPtr owner;

        public RenderWindowInterface(IntPtr owner, SolidColorBrush background)
        {
            this.owner = owner;
        }

        public IntPtr CreateRenderWindow(int x, int y, int width, int height)
        {
            return this.Create(this.owner, x, y, width, height);
        }
    }

    /// <summary>
    /// Makes render surfaces, child windows of the render window.
    /// </summary>
    internal class RenderSurfaceInterface : NativeWindowInterface
    {
        private readonly IntPtr parent;

        public RenderSurfaceInterface(IntPtr parent, SolidColorBrush background)
        {
            this.parent = parent;
        }

        /// <summary>
        /// As CreateWindowEx, gives IntPtr.Zero when the parent window does not exist.
        /// </summary>
        public IntPtr CreateChildWindow(int x, int y, int width, int height)
        {
            return NativeWindowTable.TryGet(this.parent, out _) ? this.Create(this.parent, x, y, width, height) : IntPtr.Zero;
        }
    }
}

namespace MediaEngine_Intermediate_Utility
{
    using MediaEngine_Intermediate_WindowHandling;

    internal static class Win32Utility
    {
        /// <summary>
        /// As Win32, a window is visible only while it and every ancestor in the table is.
        /// </summary>
        public static bool IsWindowVisible(IntPtr handle)
        {
            if (!NativeWindowTable.TryGet(handle, out var window))
            {
                return false;
            }

            for (; window != null; NativeWindowTable.TryGet(window.Parent, out window))
            {
                if (!window.IsVisible)
                {
                    return false;
                }
            }

            return true;
        }

        public static bool GetClientSurfaceSize(IntPtr handle, ref Size size)
        {
            if (!NativeWindowTable.TryGet(handle, out var window))
            {
                return false;
            }

            size = new Size(window.Width, window.Height);
            return true;
        }
    }
}
