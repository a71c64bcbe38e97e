/*
 * One-way converter that splits a grid's item collection by X/Y position, with the binding
 * parameter choosing the part. The parts are the header row, the header column or the body items,
 * and each is returned as a new ObservableCollection.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using FrontendUI.WPF.Controls;
using FrontendUI.WPF.Utility;

namespace FrontendUI.WPF.Editors
{
   public class GridControlSourcesCvt :IValueConverter
    {
       public static string Row = "Row";
       public static string Column = "Column";
       public static string BindingData = "BindingData";
        /// <summary>
        /// Shared instance, so code or static bindings need not create their own.
        /// </summary>
        public static GridControlSourcesCvt Cvt=new GridControlSourcesCvt();
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var v = value as ExpandableCollection<Controls.GridDataItem>;
            if (v!=null)
            {
                //Row获得标题控件行source
                if ((parameter==null?null:parameter.ToString())==Row)
                {
                    // For example, an item at (0,2) is included and the corner at (0,0) is not.
                    return new ObservableCollection<GridDataItem>(v.Where(g => g.X ==0 && g.Y > 0));
                }
                //Column获得标题控件列source
                if ((parameter == null ? null : parameter.ToString()) == Column)
                {
                    return new ObservableCollection<GridDataItem>(v.Where(g => g.Y == 0 && g.X > 0));
                }
                // Any other parameter, including null, yields the cells with both X and Y above 0.
                // So (0,0) is never in any of the three results.
                return new ObservableCollection<GridDataItem>(v.Where(g => g.X> 0 && g.Y> 0));
            }
            // A value that is not an ExpandableCollection of GridDataItem passes through
            // unchanged.
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Changes are never pushed back to the source.
            return Binding.DoNothing;
        }
    }
}
