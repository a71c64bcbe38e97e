// Stand-in for Interaction.Triggers of the Blend SDK's System.Windows.Interactivity, which no
// registry serves: the attached list of event triggers of an element.
using System.Collections.Specialized;

namespace System.Windows.Interactivity
{
    /// <summary>
    /// Holds the triggers of an element (in XAML: i:Interaction.Triggers); each trigger added is
    /// attached to that element.
    /// </summary>
    public static class Interaction
    {
        private static readonly DependencyProperty TriggerListProperty =
            DependencyProperty.RegisterAttached("TriggerList", typeof(TriggerCollection), typeof(Interaction));

        public static TriggerCollection GetTriggers(DependencyObject element)
        {
            TriggerCollection triggers = (TriggerCollection)element.GetValue(TriggerListProperty);
            if (triggers == null)
            {
                triggers = new TriggerCollection(element);
                element.SetValue(TriggerListProperty, triggers);
            }
            return triggers;
        }
    }

    /// <summary>
    /// The event triggers of one element.
    /// </summary>
    public class TriggerCollection : FreezableCollection<EventTrigger>
    {
        internal TriggerCollection(DependencyObject element)
        {
            ((INotifyCollectionChanged)this).CollectionChanged += (sender, e) =>
            {
                if (e.NewItems != null)
                    foreach (EventTrigger trigger in e.NewItems)
                        trigger.Attach(element);
            };
        }

        private TriggerCollection()
        {
        }

        protected override Freezable CreateInstanceCore()
        {
            return new TriggerCollection();
        }
    }
}
