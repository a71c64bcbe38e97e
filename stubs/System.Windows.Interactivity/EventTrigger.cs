// Stand-in for EventTrigger of the Blend SDK's System.Windows.Interactivity, which no registry
// serves: runs its actions when the named event of its element fires.
using System.Reflection;
using System.Windows.Markup;

namespace System.Windows.Interactivity
{
    /// <summary>
    /// Listens to the CLR event EventName of the element it is attached to, and runs each action
    /// with that event's argument.
    /// </summary>
    [ContentProperty("Actions")]
    public class EventTrigger : Freezable
    {
        private static readonly DependencyProperty ActionsProperty =
            DependencyProperty.Register("Actions", typeof(FreezableCollection<TriggerAction>), typeof(EventTrigger));

        private DependencyObject associatedObject;
        private string eventName;

        public EventTrigger()
        {
            SetValue(ActionsProperty, new FreezableCollection<TriggerAction>());
        }

        public string EventName
        {
            get { return eventName; }
            set
            {
                eventName = value;
                Hook();
            }
        }

        public FreezableCollection<TriggerAction> Actions
        {
            get { return (FreezableCollection<TriggerAction>)GetValue(ActionsProperty); }
        }

        internal void Attach(DependencyObject element)
        {
            associatedObject = element;
            Hook();
        }

        private void Hook()
        {
            if (associatedObject == null || string.IsNullOrEmpty(eventName))
                return;
            EventInfo eventInfo = associatedObject.GetType().GetEvent(eventName);
            if (eventInfo == null)
                throw new ArgumentException("The element has no event " + eventName);
            MethodInfo handler = typeof(EventTrigger).GetMethod("OnEvent", BindingFlags.Instance | BindingFlags.NonPublic);
            eventInfo.AddEventHandler(associatedObject, Delegate.CreateDelegate(eventInfo.EventHandlerType, this, handler));
        }

        private void OnEvent(object sender, EventArgs e)
        {
            foreach (TriggerAction action in Actions)
                action.CallInvoke(e);
        }

        protected override Freezable CreateInstanceCore()
        {
            return new EventTrigger();
        }
    }
}
