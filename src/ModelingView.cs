using Melmedex.Core.Locale;
using Melmedex.UI.Views;

namespace Melmedex.Modeling.Core
{
    /// <summary>
    /// Represents the Modeling view.
    /// </summary>
    public class ModelingView : View
    {
        private readonly GraphicsWindow _window;

        /// <summary>
        /// The default name of the Modeling view.
        /// </summary>
        public const string ViewName = "ModelingGraphicsView";

        /// <summary>
        /// Initializes a new instance of the <see cref="ModelingView"/> class.
        /// </summary>
        public ModelingView() : base(ViewName)
        {
            // The view owns this window and releases it when the view is disposed.
            _window = new GraphicsWindow();
            this.Control = _window;
        }

        /// <inheritdoc/>
        public override string ViewMenuText
        {
            get
            {
                return Message.Format("Graphics View");
            }
        }

        /// <inheritdoc/>
        protected override string DefaultTabText
        {
            get
            {
                return Message.Format("Modeling");
            }
        }

        /// <inheritdoc/>
        public override void Dispose()
        {
            // The window's resources are released before the base view is disposed.
            ReleaseResources();
            base.Dispose();
        }

        private void ReleaseResources()
        {
            // _window is set in the constructor and is readonly, so this check only matters if
            // construction failed partway.
            if (_window != null)
            {
                _window.ReleaseResources();
            }
        }

        /// <summary>
        /// Exposes the same window instance that is set as the view's Control.
        /// </summary>
        public GraphicsWindow GraphicsWindow
        {
            get
            {
                return _window;
            }
        }
    }
}
