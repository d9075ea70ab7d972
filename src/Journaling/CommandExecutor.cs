using System;
using Melmedex.Core.Events;

namespace Melmedex.Modeling.Core.Journaling
{
    /// <summary>
    /// Handles replay of journaled modeling commands, which are raised as events carrying a command
    /// guid that keys a pending future in the registrar.
    /// </summary>
    public class CommandExecutor
    {
        public bool CanExecuteCommand(IEvent eventInfo)
        {
            // Only the modeling command event name is accepted; any other event is left to other
            // handlers.
            if (eventInfo.Name != ModelingCommandInfo.ModelingCommandEventName)
                return false;
            return true;
        }

        public void ExecuteCommand(IEvent eventInfo)
        {
            // Null events and foreign event names are ignored silently rather than thrown on.
            if (eventInfo == null || eventInfo.Name != ModelingCommandInfo.ModelingCommandEventName)
                return;

            // A missing or malformed guid fails TryParse, so nothing runs.
            var commandGuidString = eventInfo.GetData(ModelingCommandInfo.GuidDataString) as string;
            if(Guid.TryParse(commandGuidString, out var commandGuid))
            {
                // Extracting removes the future, so each guid can run at most once; a second event
                // with the same guid, or an unknown guid, gets null and runs nothing.
                var future = Addin.Instance.GetCommandRegistrar().GetFutures()
                    .ExtractFuture(commandGuid);
                future?.Execute();
            }
        }
    }
}
