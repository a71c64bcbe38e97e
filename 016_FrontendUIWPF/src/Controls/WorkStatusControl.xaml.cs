/*
 * Status control bound to a solution item, exposed both as an object (DataSource) and as a path
 * string (DataSourceInfo) that has a custom editor. Each property keeps the other in step: the
 * object side writes the path into the backing field directly, and the string side looks the
 * object up in VmSolution. An empty full path is stored under the AllProcess key and mapped back
 * to an empty lookup path. Four brush properties hold busy and free colors with fixed defaults.
 */
using FrontendUI.WPF.Editors;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using VM.Core;
using VMControls.Interface;

namespace FrontendUI.WPF.Controls
{
	public partial class WorkStatusControl : BaseControl, INotifyPropertyChanged
	{
		public static readonly DependencyProperty DataSourceProperty = DependencyProperty.Register("DataSource", typeof(object), typeof(WorkStatusControl), new PropertyMetadata(null, (p, args) => WorkStatusControl.OnDataSourceChanged(p, args)));

		public const string _AllProcessKey = "AllProcess";

		public object DataSource
		{ 
			get { return GetValue(DataSourceProperty); }
			set { SetValue(DataSourceProperty, value); }
		}
		private static void OnDataSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var control = (WorkStatusControl) d;
			var no = e.NewValue;
			if (no != null)
			{
				// Writes the field, not the property, so no lookup or second DataSource change
				// follows; e.g. a source whose full path is empty yields AllProcess.
				control.dataSourceInfo = (no as IVmFullPath).FullPath == "" ? _AllProcessKey : (no as IVmFullPath).FullPath;
			}
			else
			{
				control.dataSourceInfo = null;
			}
			
		}
		private string dataSourceInfo;
		
		[Editor(typeof(CurProcessInfoEditor),typeof(string))]
		public string DataSourceInfo
		{
			get { return dataSourceInfo; }
			set
			{
				// Unchanged text does nothing; non-empty text is resolved through VmSolution, with
				// AllProcess looked up as the empty path, and empty text clears DataSource.
				if (dataSourceInfo != value)
				{
					dataSourceInfo = value;
					if (!string.IsNullOrEmpty(dataSourceInfo))
					{
						
						DataSource = VmSolution.Instance?[dataSourceInfo == _AllProcessKey ? "" : dataSourceInfo];
					}		
					else
					{
						DataSource = null;
					}	
				}
			}			
		}
		/// <summary>
		/// The default brushes are created once when the properties are registered and shared by
		/// every instance until a value is set.
		/// </summary>
		public static readonly DependencyProperty BusyBackColorProperty = DependencyProperty.Register("BusyBackColor", typeof(Brush), typeof(WorkStatusControl), new PropertyMetadata(new SolidColorBrush(Color.FromRgb(252, 245, 240))));
		public static readonly DependencyProperty BusyForeColorProperty = DependencyProperty.Register("BusyForeColor", typeof(Brush), typeof(WorkStatusControl), new PropertyMetadata(new SolidColorBrush(Color.FromRgb(248, 127, 38))));
		public static readonly DependencyProperty FreeBackColorProperty = DependencyProperty.Register("FreeBackColor", typeof(Brush), typeof(WorkStatusControl), new PropertyMetadata(new SolidColorBrush(Color.FromRgb(235, 44, 44))));
		public static readonly DependencyProperty FreeForeColorProperty = DependencyProperty.Register("FreeForeColor", typeof(Brush), typeof(WorkStatusControl), new PropertyMetadata(new SolidColorBrush(Color.FromRgb(254, 254, 254))));

		public Brush BusyBackColor
		{
			get { return (Brush) GetValue(BusyBackColorProperty); }
			set { SetValue(BusyBackColorProperty, value); }
		}
		public Brush BusyForeColor
		{
			get { return (Brush) GetValue(BusyForeColorProperty); }
			set { SetValue(BusyForeColorProperty, value); }
		}
		public Brush FreeBackColor
		{
			get { return (Brush) GetValue(FreeBackColorProperty); }
			set { SetValue(FreeBackColorProperty, value); }
		}
		public Brush FreeForeColor
		{
			get { return (Brush) GetValue(FreeForeColorProperty); }
			set { SetValue(FreeForeColorProperty, value); }
		}
		protected override void PreInit()
		{
			base.PreInit();
			// Property names handed to the base control through _propertyFilters, including
			// DataSourceInfo but not DataSource.
			_propertyFilters = new string[] { "Margin", "Size", "FreeBackColor", "FreeForeColor", "BusyForeColor", "BusyBackColor", "CornerRadius", "FitSize", "DataSourceInfo" };
		}
		/// <summary>
		/// 构造函数
		/// </summary>
		public WorkStatusControl()
		{
			InitializeComponent();
		}
		protected override void OnLoaded()
		{
			base.OnLoaded();
		}

		protected override void OnUnLoaded()
		{
			base.OnUnLoaded();

		}
	}
}
