// Stand-in for TriggerAction and TriggerAction<T> of the Blend SDK's System.Windows.Interactivity,
// which no registry serves: the action an EventTrigger runs when its event fires.
namespace System.Windows.Interactivity
{
    /// <summary>
    /// An action an EventTrigger runs. A Freezable, so that bindings on it (a Command, say) find
    /// the DataContext of the element the trigger is on.
    /// </summary>
    public abstract class TriggerAction : Freezable
    {
        internal void CallInvoke(object parameter)
        {
            Invoke(parameter);
        }

        /// <summary>
        /// Runs the action with the argument of the event that fired it.
        /// </summary>
        protected abstract void Invoke(object parameter);

        protected override Freezable CreateInstanceCore()
        {
            return (Freezable)Activator.CreateInstance(GetType());
        }
    }

    /// <summary>
    /// An action meant for elements of type T.
    /// </summary>
    public abstract class TriggerAction<T> : TriggerAction where T : DependencyObject
    {
    }
}
