using Apps.Data;
using Apps.Log;
using Apps.Localization;
using Frontend.Base;
using static Frontend.Base.Utility.Resource;
using ICSharpCode.WpfDesign.XamlDom;
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using VM.Controls;
using VM.Core;
using VM.PlatformSDKCS;
using VMControls.Interface;

namespace FrontendUI.WPF.Controls
{
	public class ConditionalLightControl : BaseControl, IComponentConnector
	{
		private int iTaskCount;

		private const int IMaxTaskCout = 5;

		private const int _globalVariableModulenNode = 13000;

		private const string _globalSciptKey = "GlobalScipt-";

		private const int MaxLen = 255;

		private Brush _okBorderColor = new SolidColorBrush(Color.FromRgb(6, 143, 44));

		private Brush _okBackColor = new SolidColorBrush(Color.FromRgb(10, 191, 61));

		private uint _okBorderThickness = 2u;

		private Brush _ngBorderColor = new SolidColorBrush(Color.FromRgb(166, 31, 31));

		private Brush _ngBackColor = new SolidColorBrush(Color.FromRgb(236, 0, 0));

		private uint _ngBorderThickness = 2u;

		public static readonly string CValueType = "ModuleStatus";

		private string _globalVariableModuleKey = string.Empty;

		private double _greaterThanTheValueThreshold;

		private double _lessThanTheValueThreshold;

		private Brush _greaterThanTheValueColor = new SolidColorBrush(Color.FromRgb(236, 0, 0));

		private Brush _lessThanTheValueColor = new SolidColorBrush(Color.FromRgb(236, 0, 0));

		private Brush _defaultValueColor = new SolidColorBrush(Color.FromRgb(236, 0, 0));

		private Brush _greaterThanTheValueBorderColor = new SolidColorBrush(Color.FromRgb(236, 0, 0));

		private Brush _lessThanTheValueBorderColor = new SolidColorBrush(Color.FromRgb(236, 0, 0));

		private Brush _defaultValueBorderColor = new SolidColorBrush(Color.FromRgb(236, 0, 0));

		private Pattern _paramType;

		private string _signalLightContent;

		public static readonly DependencyProperty TextSourceProperty = DependencyProperty.Register("DataSource", typeof(object), typeof(ConditionalLightControl), new PropertyMetadata(null, OnDataSourceChanged));

		public static readonly DependencyProperty ConditionalLightContentSourceProperty = DependencyProperty.Register("ConditionalLightContentDataSource", typeof(object), typeof(ConditionalLightControl), new PropertyMetadata(null, OnConditionalLightContentSourceChanged));

		public static readonly DependencyProperty ParamTypeSourceProperty = DependencyProperty.Register("ParamTypeSource", typeof(object), typeof(ConditionalLightControl), new PropertyMetadata(null, OnParamTypeSourceChanged));

		private bool _contentLoaded;

		public override string BindingPath
		{
			get
			{
				return base.BindingPath;
			}
			set
			{
				if (base.BindingPath != value)
				{
					base.BindingPath = value;
					if (!string.IsNullOrEmpty(value))
					{
						DataSource = value;
					}
					else
					{
						DataSource = null;
					}
				}
			}
		}

		[Browsable(false)]
		public string SignalLightContent
		{
			get
			{
				return _signalLightContent;
			}
			set
			{
				if (_signalLightContent != value)
				{
					if (!string.IsNullOrEmpty(value) && value.Length >= MaxLen)
					{
						XamlPropertyValidationFunc.OnPropertyTransValidate(new object(), new PropertyTransValidateEventArgs("SignalLightContent"));
						DorderixMessageBox.Show("Lang_ParamErr", "Lang_ContentLong", VM.Controls.MessageIcons.MB_ICONERROR, is_topmost: true);
					}
					else
					{
						_signalLightContent = value;
						base.Dispatcher.BeginInvoke((Action)delegate
						{
							ConditionalLightContentDataSource = value;
						});
						OnPropertyChanged("SignalLightContent");
					}
				}
			}
		}

		public uint OKBorderThickness
		{
			get
			{
				return _okBorderThickness;
			}
			set
			{
				_okBorderThickness = value;
				OnPropertyChanged("OKBorderThickness");
			}
		}

		public Brush OKBackColor
		{
			get
			{
				return _okBackColor;
			}
			set
			{
				_okBackColor = value;
				OnPropertyChanged("OKBackColor");
			}
		}

		public Brush OKBorderColor
		{
			get
			{
				return _okBorderColor;
			}
			set
			{
				_okBorderColor = value;
				OnPropertyChanged("OKBorderColor");
			}
		}

		public uint NGBorderThickness
		{
			get
			{
				return _ngBorderThickness;
			}
			set
			{
				_ngBorderThickness = value;
				OnPropertyChanged("NGBorderThickness");
			}
		}

		public Brush NGBackColor
		{
			get
			{
				return _ngBackColor;
			}
			set
			{
				_ngBackColor = value;
				OnPropertyChanged("NGBackColor");
			}
		}

		public Brush NGBorderColor
		{
			get
			{
				return _ngBorderColor;
			}
			set
			{
				_ngBorderColor = value;
				OnPropertyChanged("NGBorderColor");
			}
		}

		public string GlobalVariableModuleKey
		{
			get
			{
				if (string.IsNullOrWhiteSpace(_globalVariableModuleKey))
				{
					IVmModule ivmModule = ((IVmSolution)VmSolution.Instance).GetAllModule().FirstOrDefault((IVmModule f) => f.ID == _globalVariableModulenNode);
					if (ivmModule != null)
					{
						_globalVariableModuleKey = ivmModule.Name;
					}
				}
				return _globalVariableModuleKey;
			}
		}

		public double GreaterThanTheValueThreshold
		{
			get
			{
				return _greaterThanTheValueThreshold;
			}
			set
			{
				_greaterThanTheValueThreshold = value;
				OnPropertyChanged("GreaterThanTheValueThreshold");
			}
		}

		public double LessThanTheValueThreshold
		{
			get
			{
				return _lessThanTheValueThreshold;
			}
			set
			{
				_lessThanTheValueThreshold = value;
				OnPropertyChanged("LessThanTheValueThreshold");
			}
		}

		public Brush GreaterThanTheValueColor
		{
			get
			{
				return _greaterThanTheValueColor;
			}
			set
			{
				_greaterThanTheValueColor = value;
				OnPropertyChanged("GreaterThanTheValueColor");
			}
		}

		public Brush LessThanTheValueColor
		{
			get
			{
				return _lessThanTheValueColor;
			}
			set
			{
				_lessThanTheValueColor = value;
				OnPropertyChanged("LessThanTheValueColor");
			}
		}

		public Brush DefaultValueColor
		{
			get
			{
				return _defaultValueColor;
			}
			set
			{
				_defaultValueColor = value;
				OnPropertyChanged("DefaultValueColor");
			}
		}

		public Brush GreaterThanTheValueBorderColor
		{
			get
			{
				return _greaterThanTheValueBorderColor;
			}
			set
			{
				_greaterThanTheValueBorderColor = value;
				OnPropertyChanged("GreaterThanTheValueBorderColor");
			}
		}

		public Brush LessThanTheValueBorderColor
		{
			get
			{
				return _lessThanTheValueBorderColor;
			}
			set
			{
				_lessThanTheValueBorderColor = value;
				OnPropertyChanged("LessThanTheValueBorderColor");
			}
		}

		public Brush DefaultValueBorderColor
		{
			get
			{
				return _defaultValueBorderColor;
			}
			set
			{
				_defaultValueBorderColor = value;
				OnPropertyChanged("DefaultValueBorderColor");
			}
		}

		public Pattern ParamType
		{
			get
			{
				return _paramType;
			}
			set
			{
				if (_paramType != value)
				{
					_paramType = value;
					if (_paramType == Pattern.Int)
					{
						ValueType = "int";
					}
					else
					{
						ValueType = "float";
					}
					if (base.IsDesignMode)
					{
						BindingPath = null;
					}
					SignalLightContent = "0";
					OnPropertyChanged("ParamType");
				}
			}
		}

		public object DataSource
		{
			get
			{
				return GetValue(TextSourceProperty);
			}
			set
			{
				SetValue(TextSourceProperty, value);
			}
		}

		public object ConditionalLightContentDataSource
		{
			get
			{
				return GetValue(ConditionalLightContentSourceProperty);
			}
			set
			{
				SetValue(ConditionalLightContentSourceProperty, value);
			}
		}

		public object ParamTypeSource
		{
			get
			{
				return GetValue(ParamTypeSourceProperty);
			}
			set
			{
				SetValue(ParamTypeSourceProperty, value);
			}
		}

		public ConditionalLightControl()
		{
			InitializeComponent();
			ValueType = ((ParamType == Pattern.Int) ? "int" : "float");
			base.Unloaded += delegate
			{
				RemoveSource();
				base.WorkStatusChanged -= ConditionalLightControl_WorkStatusChanged;
			};
			base.Loaded += delegate
			{
				UpdateSource();
				base.WorkStatusChanged -= ConditionalLightControl_WorkStatusChanged;
				base.WorkStatusChanged += ConditionalLightControl_WorkStatusChanged;
			};
		}

		private static void OnDataSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			ConditionalLightControl conditionalLightControl = (ConditionalLightControl)d;
			object oldValue = e.OldValue;
			object newValue = e.NewValue;
			if (oldValue != null)
			{
				conditionalLightControl.RemoveSource(oldValue.ToString());
			}
			if (newValue != null)
			{
				conditionalLightControl._bingdingPath = newValue.ToString();
				conditionalLightControl.UpdateSource();
				return;
			}
			conditionalLightControl._bingdingPath = null;
		}

		private static void OnConditionalLightContentSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			ConditionalLightControl conditionalLightControl = (ConditionalLightControl)d;
			object oldValue = e.OldValue;
			object newValue = e.NewValue;
			if (newValue != null)
			{
				conditionalLightControl._signalLightContent = newValue.ToString();
				conditionalLightControl.OnPropertyChanged("SignalLightContent");
			}
			else
			{
				conditionalLightControl._signalLightContent = null;
			}
		}

		private static void OnParamTypeSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			ConditionalLightControl conditionalLightControl = (ConditionalLightControl)d;
			object oldValue = e.OldValue;
			object newValue = e.NewValue;
			oldValue = e.OldValue;
			if (e.NewValue != null)
			{
				conditionalLightControl._paramType = StringToPatternTypeConverts(newValue.ToString());
				conditionalLightControl.ValueType = ((conditionalLightControl._paramType == Pattern.Int) ? "int" : "float");
			}
			else
			{
				conditionalLightControl._paramType = Pattern.Int;
				conditionalLightControl.ValueType = "int";
			}
		}

		protected override void PreInit()
		{
			base.PreInit();
			_propertyFilters = new string[15]
			{
				"Margin",
				"Size",
				"CornerRadius",
				"FitSize",
				"BindingPath",
				"SignalLightContent",
				"ParamType",
				"GreaterThanTheValueColor",
				"GreaterThanTheValueThreshold",
				"GreaterThanTheValueBorderColor",
				"LessThanTheValueColor",
				"LessThanTheValueThreshold",
				"LessThanTheValueBorderColor",
				"DefaultValueColor",
				"DefaultValueBorderColor"
			};
		}

		protected override void OnLoaded()
		{
			base.OnLoaded();
		}

		protected override void OnUnLoaded()
		{
			base.OnUnLoaded();
		}

		private void UpdateSource()
		{
			try
			{
				if (string.IsNullOrWhiteSpace(BindingPath))
				{
					return;
				}
				if (BindingPath.Contains(GlobalVariableModuleKey) && !string.IsNullOrWhiteSpace(GlobalVariableModuleKey))
				{
					GetGlobalVarParamUnit();
					return;
				}
				if (!(VmSolution.Instance?[BindingPath] is IVmIO ioValue))
				{
					if (string.IsNullOrWhiteSpace(BindingPath))
					{
						return;
					}
					string[] array = BindingPath.Split(new char[1]
					{
						'.'
					});
					if (array == null || array.Length < 4)
					{
						return;
					}
					IVmModule vmModule = GetVmModule();
					if (vmModule == null)
					{
						return;
					}
					WeakEventManager<IVmModule, EventArgs>.RemoveHandler(vmModule, "ModuleParamChanged", ModuleParamCallBack);
					WeakEventManager<IVmModule, EventArgs>.AddHandler(vmModule, "ModuleParamChanged", ModuleParamCallBack);
					if (iTaskCount < IMaxTaskCout)
					{
						Interlocked.Increment(ref iTaskCount);
						Task.Run(delegate
						{
							try
							{
								string stempValue = vmModule.Params[array[array.Length - 1]];
								UpDateInfo(stempValue);
							}
							catch (VmException ex)
							{
								LogHelper.frontedLog.Error(ex);
							}
							catch (Exception ex)
							{
								LogHelper.frontedLog.Error(ex);
							}
							Interlocked.Decrement(ref iTaskCount);
						});
					}
				}
				else
				{
					if (ioValue.Owner == null)
					{
						return;
					}
					ioValue.Owner.SubscribeCount++;
					WeakEventManager<IVmIO, EventArgs>.RemoveHandler(ioValue, "ValueChanged", VmIO_OnGetAllData);
					WeakEventManager<IVmIO, EventArgs>.AddHandler(ioValue, "ValueChanged", VmIO_OnGetAllData);
				}
			}
			catch (Exception ex2)
			{
				LogHelper.frontedLog.Error(ex2);
			}
		}

		private void ConditionalLightControl_WorkStatusChanged(object sender, ProcessStatusArgs e)
		{
			switch (e.Workstatus)
			{
			default:
				return;
			case WORKSTATUS.STOP:
			case WORKSTATUS.RUNONCE:
				break;
			case WORKSTATUS.RUN:
				return;
			}
			GetGlobalVarParamUnit();
		}

		private void VmIO_OnGetAllData(object sender, EventArgs args)
		{
			if (args is ValueEventArgs valueEventArgs)
			{
				try
				{
					string stempValue = GetVmIOValue(valueEventArgs.Value, valueEventArgs.ValueType);
					UpDateInfo(stempValue);
				}
				catch (Exception ex)
				{
					LogHelper.frontedLog.Error(ex);
				}
			}
		}

		private void GetGlobalVarParamUnit()
		{
			if (string.IsNullOrWhiteSpace(BindingPath) || !BindingPath.Contains(GlobalVariableModuleKey))
			{
				return;
			}
			string[] array = BindingPath.Split(new char[1]
			{
				'.'
			});
			if (array != null && array.Length == 2)
			{
				string paramValue = string.Empty;
				if (iTaskCount < IMaxTaskCout)
				{
					Interlocked.Increment(ref iTaskCount);
					Task.Run(delegate
					{
						try
						{
							ServerSDKManager.serverSDKManager.mModuleManager.GetParamValue(_globalVariableModulenNode, _globalSciptKey + array[1], ref paramValue, false);
							UpDateInfo(paramValue);
						}
						catch (Exception ex)
						{
							LogHelper.frontedLog.Error(ex);
						}
						Interlocked.Decrement(ref iTaskCount);
					});
				}
			}
		}

		private void ModuleParamCallBack(object sender, EventArgs e)
		{
			if (e is ValueEventArgs valueEventArgs)
			{
				if (!(valueEventArgs.Value is string text) || string.IsNullOrWhiteSpace(text))
				{
					return;
				}
				if (string.IsNullOrWhiteSpace(BindingPath))
				{
					return;
				}
				string[] array = BindingPath.Split(new char[1]
				{
					'.'
				});
				if (array == null || array.Length < 4 || !(text == array[array.Length - 1]) || !(GetVmModule() is IVmModule vmModule))
				{
					return;
				}
				if (iTaskCount < IMaxTaskCout)
				{
					Interlocked.Increment(ref iTaskCount);
					Task.Run(delegate
					{
						try
						{
							string stempValue = vmModule.Params[array[array.Length - 1]];
							UpDateInfo(stempValue);
						}
						catch (Exception ex)
						{
							LogHelper.frontedLog.Error(ex);
						}
						Interlocked.Decrement(ref iTaskCount);
					});
				}
			}
		}

		private IVmModule GetVmModule()
		{
			IVmModule result = null;
			if (string.IsNullOrWhiteSpace(BindingPath))
			{
				return result;
			}
			_ = BindingPath;
			string[] array = BindingPath.Split(new char[1]
			{
				'.'
			});
			if (array == null || array.Length < 4)
			{
				return result;
			}
			int num = array.Length - 2;
			string text = "";
			for (int i = 0; i < num; i++)
			{
				text = text + array[i] + ".";
			}
			text = text.TrimEnd('.');
			if (string.IsNullOrWhiteSpace(text))
			{
				return result;
			}
			try
			{
				result = (VmSolution.Instance?[text] as IVmModule);
			}
			catch (Exception ex)
			{
				LogHelper.frontedLog.Error(ex);
			}
			return result;
		}

		private void RemoveSource()
		{
			RemoveSource(BindingPath);
		}

		private void RemoveSource(string path)
		{
			if (!string.IsNullOrWhiteSpace(path) && VmSolution.Instance?[path] is IVmIO ioValue && ioValue.Owner != null)
			{
				if (ioValue.Owner.SubscribeCount > 0)
				{
					ioValue.Owner.SubscribeCount--;
				}
				WeakEventManager<IVmIO, EventArgs>.RemoveHandler(ioValue, "ValueChanged", VmIO_OnGetAllData);
			}
		}

		private void UpDateInfo(string stempValue)
		{
			try
			{
				SignalLightContent = stempValue;
				double num = System.Convert.ToDouble(stempValue);
				if (num > GreaterThanTheValueThreshold)
				{
					NGBackColor = GreaterThanTheValueColor;
					NGBorderColor = GreaterThanTheValueBorderColor;
				}
				else if (num < LessThanTheValueThreshold)
				{
					NGBackColor = LessThanTheValueColor;
					NGBorderColor = LessThanTheValueBorderColor;
				}
				else
				{
					NGBackColor = DefaultValueColor;
					NGBorderColor = DefaultValueBorderColor;
				}
			}
			catch (Exception ex)
			{
				LogHelper.frontedLog.Error(ex);
			}
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		public void InitializeComponent()
		{
			if (!_contentLoaded)
			{
				_contentLoaded = true;
				Uri resourceLocator = new Uri("/FrontendUI.WPF;component/controls/conditionallightcontrol.xaml", UriKind.Relative);
				Application.LoadComponent(this, resourceLocator);
			}
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		void IComponentConnector.Connect(int connectionId, object target)
		{
			_contentLoaded = true;
		}
	}
}
