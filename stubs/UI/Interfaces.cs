// Stand-in for the host's GUI extension interfaces: GUI load, explorer tab contexts.
using System.Collections.Generic;
using Melmedex.UI.Toolkit;

namespace Melmedex.UI.Interfaces
{
    public class GuiDefineContext
    {
    }

    public interface IDefineGui
    {
        void Load(GuiDefineContext context);
    }

    public interface IExploreTabContext
    {
        object Source { get; set; }
        string Name { get; set; }
        string Label { get; set; }
        string Tooltip { get; }
        object Owner { get; set; }
        Image Icon { get; }
        IDictionary<string, object> Data { get; set; }
    }

    public class TabContext
    {
        internal TabContext(IExploreTabContext context)
        {
            Context = context;
        }

        internal IExploreTabContext Context { get; }

        public string AssociatedLayout { get; set; }
    }
}
