// Stand-in for the host's views: a named view holding a control, and the tab context view.
using System.Collections.Generic;
using Melmedex.UI.Interfaces;
using Melmedex.UI.Toolkit;

namespace Melmedex.UI.Views
{
    public class View
    {
        public View(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public GraphicsControl Control { get; protected set; }

        public virtual string ViewMenuText => Name;

        protected virtual string DefaultTabText => Name;

        public virtual void Dispose()
        {
            Control?.Dispose();
        }
    }

    public class TabContextView : View
    {
        private readonly List<IExploreTabContext> _tabs = new List<IExploreTabContext>();

        public TabContextView() : base("TabContext")
        {
        }

        public IEnumerable<IExploreTabContext> Tabs => _tabs;

        public TabContext Add(IExploreTabContext context)
        {
            _tabs.Add(context);
            return new TabContext(context);
        }
    }

    public enum ViewCategory
    {
        AnalysisSolution
    }
}
