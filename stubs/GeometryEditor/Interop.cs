// Stand-in for the geometry editor's interop surface: the native window calls (recorded on the
// editor's window objects), the results-database location wrappers and the transfer interfaces.
using System;
using System.Linq;
using SpaceClaim.UserInterface;

namespace SpaceClaim.Win32
{
    public static class UnsafeNativeMethods
    {
        // Answers the window's previous parent; a handle the editor does not own changes nothing.
        public static IntPtr SetParent(IntPtr child, IntPtr newParent)
        {
            FullEmbedding.Call("SetParent", child, newParent);
            var window = Find(child);
            if (window == null)
            {
                return IntPtr.Zero;
            }
            var previous = window.Parent;
            window.Parent = newParent;
            return previous;
        }

        public static bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint flags)
        {
            FullEmbedding.Call("SetWindowPos", hWnd, hWndInsertAfter, x, y, cx, cy, flags);
            var window = Find(hWnd);
            if (window == null)
            {
                return false;
            }
            window.X = x;
            window.Y = y;
            window.Width = cx;
            window.Height = cy;
            window.Flags = flags;
            return true;
        }

        static Window Find(IntPtr handle) => FullEmbedding.Windows.FirstOrDefault(w => w.Handle == handle);
    }
}

namespace SpaceClaim.SpecialResultsFoundation
{
    // A location of the results database: part and surface ids are the document's body and face
    // ids; All (-1) stands for every part or every surface.
    public interface IApolloLocation
    {
    }

    public class ApolloGlobalLocationWrapper : IApolloLocation
    {
        public override string ToString() => "global";
    }

    public class ApolloPartLocationWrapper : IApolloLocation
    {
        public const int All = -1;

        public ApolloPartLocationWrapper(int partId)
        {
            PartId = partId;
        }

        public int PartId { get; }

        public override string ToString() => "part " + PartId;
    }

    public class ApolloSurfaceLocationWrapper : IApolloLocation
    {
        public ApolloSurfaceLocationWrapper(int partId, int surfaceId)
        {
            PartId = partId;
            SurfaceId = surfaceId;
        }

        public int PartId { get; }
        public int SurfaceId { get; }

        public override string ToString() => "surface " + PartId + "/" + SurfaceId;
    }
}

namespace MelmedexModelingInterfaces
{
    public interface IMelmedexNativeConfiguration
    {
        AnsModelManager.Adapter.Configuration.COM.IAnsConfigurationCOM RawConfiguration { get; }
    }
}

namespace AnsModelManager.Adapter.Configuration.COM
{
    public interface IAnsConfigurationCOM
    {
    }
}

namespace Melmedex.Common.Interop.DSPartMgr
{
    public interface IPmPartMgr
    {
    }
}
