/*
 * Button subclass that adds a string Source dependency property, empty by default, for XAML to set
 * or bind; InitializeComponent loads its markup.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace LanvoTo.Controls
{
  /// <summary>
  /// ImageButton.xaml 的交互逻辑
  /// </summary>
  public partial class ImageButton : Button
  {
    /// 创建依赖项属性 Source， 作为按钮背景图片源
    public static readonly DependencyProperty SourceProperty =
        DependencyProperty.Register("Source", typeof(String),
        typeof(ImageButton), new PropertyMetadata(""));


    public ImageButton()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Stores through SetValue, so bindings and styles can supply Source.
    /// </summary>
    public String Source
    {
      get { return (String)GetValue(SourceProperty); }
      set { SetValue(SourceProperty, value); }
    }
  }
}
