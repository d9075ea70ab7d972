// Stand-in for the host's UI toolkit: graphics control with a window handle, idle event, images,
// geometry values, panes and layouts.
using System;

namespace Melmedex.UI.Toolkit
{
    public static class Application
    {
        public static event Action OnIdle;

        // Host action: the UI loop went idle.
        public static void RaiseIdle() => OnIdle?.Invoke();
    }

    public class EventArgs
    {
    }

    public class SizeChangedEventArgs : EventArgs
    {
        public SizeChangedEventArgs(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }
        public int Height { get; }
    }

    public class Image
    {
        public Image(int width, int height)
        {
            Width = width;
            Height = height;
        }

        internal int Width { get; }
        internal int Height { get; }
    }

    public class GraphicsControl
    {
        private static long _lastHandle = 0x10000;

        public GraphicsControl()
        {
            Handle = new IntPtr(++_lastHandle);
            InitializeControl();
        }

        public IntPtr Handle { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        public bool Visible { get; private set; }

        protected virtual void InitializeControl()
        {
        }

        protected virtual void OnVisibilityChanged(EventArgs args)
        {
        }

        protected virtual void OnSizeChanged(SizeChangedEventArgs args)
        {
        }

        // Releases the window handle.
        public void Dispose()
        {
            Handle = IntPtr.Zero;
        }

        internal void SetSize(int width, int height)
        {
            if (width == Width && height == Height)
            {
                return;
            }
            Width = width;
            Height = height;
            OnSizeChanged(new SizeChangedEventArgs(width, height));
        }

        internal void SetVisible(bool visible)
        {
            if (visible == Visible)
            {
                return;
            }
            Visible = visible;
            OnVisibilityChanged(new EventArgs());
        }
    }
}

namespace Melmedex.UI.Toolkit.Drawing
{
    public struct Point
    {
        public Point(int x, int y)
        {
            X = x;
            Y = y;
        }

        internal int X { get; }
        internal int Y { get; }
    }

    public struct Size
    {
        public Size(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }
        public int Height { get; }
    }
}

namespace Melmedex.UI.Toolkit.WindowManager
{
    public class Pane
    {
        internal Pane(string name)
        {
            Name = name;
        }

        internal string Name { get; }
        public bool AlwaysOnTop { get; set; }
        public bool ShowHeader { get; set; }
    }

    public class Layout
    {
        internal Layout(string name, Pane pane)
        {
            Name = name;
            Pane = pane;
        }

        internal string Name { get; }
        internal Pane Pane { get; }
    }
}
