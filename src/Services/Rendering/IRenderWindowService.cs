using System;
using System.Windows;

namespace Telvonex.MediaEngine.Services.Rendering
{
    /// <summary>
    /// The native render window that holds every render surface of an owner window.
    /// </summary>
    public interface IRenderWindowService : IDisposable
    {
        RenderWindowId RenderWindowId { get; }

        void Show();

        void Hide();

        void ForceZOrder();

        void Move(Point position, Size size);
    }
}
