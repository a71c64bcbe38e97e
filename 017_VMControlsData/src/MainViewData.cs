/*
 * Keeps the main view's current module and item selections as properties that raise change
 * notifications, and exposes a command that turns a selection-changed argument into the new
 * SelectedModule.
 */
using GateWay.Data;
using Mvvm.Commands;
using System.Windows.Input;
using VMControls.Interface;

namespace VMControls.Data
{
    public class MainViewData : NotifyPropertyChangedBase
    {
        private IVmModule selectedModule;
        public IVmModule SelectedModule
        {
            get { return this.selectedModule; }
            set
            {
                // Interface operands compare by reference, so assigning the same module again
                // raises no notification.
                if (value != this.selectedModule)
                {
                    this.selectedModule = value;
                    this.OnPropertyChanged("SelectedModule");
                }
            }
        }

        private IVmModule selectedItem;
        public IVmModule SelectedItem
        {
            get { return this.selectedItem; }
            set
            {
                if (value != this.selectedItem)
                {
                    this.selectedItem = value;
                    this.OnPropertyChanged("SelectedItem");
                }
            }
        }

        DelegateCommand<object> selectionChangedCommand = null;
        public ICommand SelectionChangedCommand
        {
            get
            {
                // Built on first read and then reused, so bindings always receive the same command
                // instance.
                return this.selectionChangedCommand ??
                       (this.selectionChangedCommand =
                           new DelegateCommand<object>(this.SelectionChangedCommandExecute));
            }
        }

        private void SelectionChangedCommandExecute(object module)
        {
            // The as cast means an argument that is not an IVmModule, or null, clears
            // SelectedModule rather than throwing.
            this.SelectedModule = module as IVmModule;
        }
    }
}
