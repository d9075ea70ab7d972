/*
 * Builds a standard StartedEditing event on the Geometry topic for ModelingView.ViewName and
 * stores the edited Modeling reference under the "Entity" key, which ModelingReference reads back.
 */
using Melmedex.Core.DataModel;
using Melmedex.Core.Events;

namespace Melmedex.Modeling.Core.Events
{
    public class StartedEditingEvent : StandardEvent
    {
        public StartedEditingEvent(DataReference modelingDataReference)
            : base(Constants.EventNames.StartedEditing, Constants.EventTopics.Geometry, ModelingView.ViewName)
        {
            AddData("Entity", modelingDataReference);
        }

        public DataReference ModelingReference => GetData("Entity") as DataReference;
    }
}
