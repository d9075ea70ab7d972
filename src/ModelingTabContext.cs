using System.Collections.Generic;
using Melmedex.UI.Interfaces;
using Melmedex.UI.Toolkit;

namespace Melmedex.Modeling.Core
{
    /// <summary>
    /// Modeling Tab Context class
    /// </summary>
    public class ModelingTabContext : IExploreTabContext
    {
        /// <summary>
        /// Source starts as the name passed to the constructor.
        /// </summary>
        private object _source;
        private string _tooltip;
        private object _owner;
        /// <summary>
        /// Holds a copy of whatever dictionary is assigned, so later edits to the caller's
        /// dictionary do not reach it.
        /// </summary>
        private Dictionary<string, object> _data;

        /// <summary>
        /// Gets or sets the source of this TabContext.
        /// </summary>
        public object Source
        {
            get => _source;
            set => _source = value;
        }

        /// <summary>
        /// Gets or sets internal name of this tab context.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the label of this context.
        /// </summary>
        public string Label { get; set; }

        /// <summary>
        /// Gets the tooltip for this context.
        /// </summary>
        /// <remarks>
        /// If no tooltip is specified, the <see cref="Name"/> will be used.
        /// </remarks>
        public string Tooltip
        {
            // A null or empty tooltip falls back to Name, which can itself be null.
            get
            {
                if (string.IsNullOrEmpty(_tooltip))
                {
                    return Name;
                }
                return _tooltip;
            }
        }

        /// <summary>
        /// Gets or sets the owner of this <see cref="IExploreTabContext"/>.
        /// </summary>
        public object Owner
        {
            get => _owner;
            set => _owner = value;
        }

        /// <summary>
        /// Gets or sets a <see cref="UI.Toolkit.Image"/> that provides a representation
        /// of this tab.
        /// </summary>
        public Image Icon { get; internal set; }

        /// <summary>
        /// Gets or sets a dictionary that can contain arbitrary data.
        /// </summary>
        public IDictionary<string, object> Data
        {
            get => _data;
            set
            {
                if (value != null)
                {
                    // Copied rather than stored; the copy uses the default string comparer, not
                    // the source's comparer.
                    _data = new Dictionary<string, object>(value);
                }
                else
                {
                    // A null assignment clears the data; the getter then returns null.
                    _data = null;
                }
            }
        }

        /// <summary>
        /// Constructs a new instance of the <see cref="ModelingTabContext"/> class.
        /// </summary>
        /// <param name="name">The name for this context.</param>
        /// <param name="label">The label for the explore tab.</param>
        /// <param name="tooltip">The tooltip for the explore tab.</param>
        /// <param name="image">The image for the explore tab.</param>
        public ModelingTabContext(string name, string label, string tooltip, Melmedex.UI.Toolkit.Image image)
        {
            this.Name = name;
            this.Label = label;
            // There is no tooltip setter; it can only be given here.
            this._tooltip = tooltip;
            this.Icon = image;
            this._source = name;
        }
    }
}
