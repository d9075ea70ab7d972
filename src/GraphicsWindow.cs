/*
 * Hosts a separately created native window inside a toolkit graphics control. On initialization it
 * detaches that window's handle, reparents it under this control's handle, and from then on keeps
 * it sized to the control. A visibility change resizes the child, hooks or unhooks the application
 * idle event to ModelingAPI.RaiseIdle, and reports visibility to ModelingAPI. _eventsHooked
 * prevents a second idle subscription while the control stays visible.
 */
namespace Melmedex.Modeling.Core
{
    using System;
    using Melmedex.UI.Toolkit;
    using SpaceClaim.Win32;

    /// <summary>
    /// Graphics window.
    /// </summary>
    public class GraphicsWindow : GraphicsControl
    {
        private bool _eventsHooked;
        private IntPtr _childHandle = IntPtr.Zero;

        /// <summary>
        /// Component initialization.
        /// </summary>
        protected override void InitializeControl()
        {
            // Attaching runs before the base initialization, so the child is parented and sized
            // first.
            AttachFullEmbeddingWindow();

            base.InitializeControl();
        }

        private void AttachFullEmbeddingWindow()
        {
            // Detach the full embedding window
            _childHandle = SpaceClaim.FullEmbedding.DetachAll(true);

            // A zero handle means no window was detached, so there is nothing to reparent.
            if (_childHandle != IntPtr.Zero)
            {
                UnsafeNativeMethods.SetParent(_childHandle, Handle);
            }

            Resize(Width, Height);
        }

        internal void UpdateWindow()
        {
            Resize(Width, Height);
        }

        /// <inheritdoc/>
        protected override void OnVisibilityChanged(Melmedex.UI.Toolkit.EventArgs args)
        {
            Resize(Width, Height);

            base.OnVisibilityChanged(args);

            if (Visible)
            {
                HookEvents();
            }
            else
            {
                UnhookEvents();
            }

            ModelingAPI.SetEmbeddedWindowVisible(Visible);
        }

        /// <inheritdoc/>
        protected override void OnSizeChanged(SizeChangedEventArgs args)
        {
            // Resize window
            if (args.Width <= 0 || args.Height <= 0)
            {
                // Zero or negative sizes return early, so the child keeps its last size and the
                // base handler is not called.
                return;
            }
            Resize(args.Width, args.Height);

            base.OnSizeChanged(args);
        }

        private void Resize(int width, int height)
        {
            // Places the child at the control's origin with the given size; 0x0040 is the Win32
            // SWP_SHOWWINDOW flag, so the call also shows it.
            UnsafeNativeMethods.SetWindowPos(_childHandle, IntPtr.Zero, 0, 0, width, height, 0x0040);
        }

        public void ReleaseResources()
        {
            Dispose();
        }

        private void HookEvents()
        {
            if(_eventsHooked)
            {
                return;
            }

            UI.Toolkit.Application.OnIdle += ModelingAPI.RaiseIdle;
            _eventsHooked = true;
        }

        private void UnhookEvents()
        {
            UI.Toolkit.Application.OnIdle -= ModelingAPI.RaiseIdle;
            _eventsHooked = false;
        }
    }
}
