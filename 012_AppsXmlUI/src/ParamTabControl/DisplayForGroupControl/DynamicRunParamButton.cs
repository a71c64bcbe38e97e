/*
 * Button that exposes, through EditMethod, a DialogHandler which opens a modal
 * DynamicRunParamDisplayWin over the data source it is given and returns that dialog's result.
 */
using Apps.BaseData;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Apps.XmlUI.ParamTabControl.DisplayForGroupControl
{
    public class DynamicRunParamButton : Button, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public DialogHandler EditMethod
        {
            // Each read builds a new delegate over Edit.
            get { return new DialogHandler(Edit); }
        }

        private bool? Edit(object dataSource)
        {
            DynamicRunParamDisplayWin window = new DynamicRunParamDisplayWin
            {
                Owner = Window.GetWindow(this)
            };
            window.DataContext = dataSource;
            bool? result = window.ShowDialog();
            // DataContext is cleared once ShowDialog returns, so the closed window is no longer
            // bound to the data source.
            window.DataContext = null;
            return result;
        }
    }
}
