using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using Telvonex.Core.Contracts;
using MediaEngine_Intermediate_WindowHandling;

namespace Telvonex.MediaEngine.Services.Rendering.Private
{
    /// <summary>
    /// Exposes the native render window and the window associated with all streaming surfaces
    /// </summary>
    internal class RenderWindowService : IRenderWindowService
    {
        // Legacy interop flags. Needed for the lifetime of the app
        public static uint SWP_NOMOVE = 0x0002;
        public static uint SWP_NOSIZE = 0x0001;
        public static uint SWP_NOACTIVATE = 0x0010;
        public static uint SWP_NOSENDCHANGING = 0x0400;
        public static uint SWP_NOOWNERZORDER = 0x200;

        //Regular z-order stuff
        static readonly uint ZOrderOptions = (SWP_NOACTIVATE | SWP_NOSIZE | SWP_NOMOVE | SWP_NOSENDCHANGING | SWP_NOOWNERZORDER);

        private readonly RenderWindowInterface renderWindowInterface;
        private readonly IntPtr handle;
        private readonly IntPtr ownerHandle;
        private bool disposed;

        /// <summary>
        /// WindowInteropHelper.Handle is IntPtr.Zero until the owner's native window exists, so the
        /// owner must have its handle before this is constructed.
        /// </summary>
        public RenderWindowService(Point position, Size size, Window ownerWindow, SolidColorBrush background)
        {
            Parameter.RequiresNotNull(ownerWindow);
            Parameter.RequiresNotNull(background);

            //Creates an API interface over unmanaged code to create a window to create child windows with
            this.renderWindowInterface = new RenderWindowInterface(new WindowInteropHelper(ownerWindow).Handle, background);
            this.handle = CreateRenderWindow(position, size);
            this.ownerHandle = new WindowInteropHelper(ownerWindow).Handle;
        }

        ~RenderWindowService()
        {
            Dispose();
        }

        /// <summary>
        /// The handle is narrowed to int for the id. IntPtr.ToInt32 throws OverflowException in a
        /// 64-bit process when the value does not fit.
        /// </summary>
        public RenderWindowId RenderWindowId => (RenderWindowId)this.handle.ToInt32();

        /// <summary>
        /// Shows the window
        /// </summary>
        public void Show()
        {
            RenderWindowInterface.ShowWindow(this.handle);
        }
        /// <summary>
        /// Hides the window
        /// </summary>
        public void Hide()
        {
            RenderWindowInterface.HideWindow(this.handle);
        }

        /// <summary>
        /// Ensures that the render window is always stacked at the bottom of the owner window
        /// </summary>
        public void ForceZOrder()
        {
            // SWP_NOMOVE and SWP_NOSIZE make the zero coordinates and size ignored, so only the
            // stacking relative to ownerHandle changes.
            RenderWindowInterface.SetPosition(this.handle, this.ownerHandle, 0, 0, 0, 0, ZOrderOptions);
        }

        /// <summary>
        /// Moves the render window in the owner space coordinate system
        /// </summary>
        public void Move(Point position, Size size)
        {
            RenderWindowInterface.SetClientRectangle(this.handle, position, size);
        }

        public void Dispose()
        {
            // The interface is disposed before the window is destroyed. Repeated calls do nothing.
            if (!disposed)
            {
                this.renderWindowInterface.Dispose();
                RenderWindowInterface.DestroyWindow(this.handle);
            }
            disposed = true;

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Creates the native window. Do not pass negative values for size
        /// </summary>
        private IntPtr CreateRenderWindow(Point position, Size size)
        {
            // Same pixel rounding as RenderService: position (3.2, 4.0) with size (640, 480) gives
            // x=3, y=4, width 641 and height 480.
            var x = (int)position.X;
            var y = (int)position.Y;
            var width = (int)size.Width;
            var height = (int)size.Height;
            var fractionX = position.X - x;
            var fractionY = position.Y - y;

            if (fractionX > 0)
            {
                width++;
            }

            if (fractionY > 0)
            {
                height++;
            }

            return this.renderWindowInterface.CreateRenderWindow(x, y, width, height);
        }
    }
}
