// Stand-in for Prism's InteractionRequestTrigger (Prism.Interactivity.InteractionRequest): the
// trigger that fires its actions when the interaction request it is bound to is raised.
using System.Windows.Interactivity;

namespace Prism.Interactivity.InteractionRequest
{
    public class InteractionRequestTrigger : EventTrigger
    {
        protected override string GetEventName()
        {
            return "Raised";
        }
    }
}
