/*
 * Describes the frontend's top-level element: a RootControl whose dependency properties carry the
 * window title, title visibility, topmost, movable and taskbar-hiding switches, and the
 * parameter-edit state. Instances come from parsing the frontend XAML through Genarate, and
 * ExternalHost sizes its host from the root's Width and Height. A title left null when the control
 * loads is replaced with a localized default. AutoChangeSizeForSDKMode passes a resize from one
 * size to another on to the base class.
 */
using Apps.Localization;
using FrontendUI.WPF.Editors;
using FrontendUI.WPF.Helper;
using ICSharpCode.WpfDesign.XamlDom;
using System;
using Apps;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using VMControls.Interface;
using VM.Core;
using System.Drawing.Design;
using System.Drawing;
using WpfPoint = System.Windows.Point;
using WpfSize = System.Windows.Size;

namespace FrontendUI.WPF.Controls
{
    /// <summary>
    /// Root.xaml 的交互逻辑
    /// </summary>
    public class Root : RootControl
    {
        public Root()
        {
            // Set in the constructor, so the list is in place before any XAML property is applied.
            this._propertyFilters = new string[] { "Size", "Background", "Title", "HeaderBrush", "FrontendTopmostAble", "FrontendWindowMoveAble", "HideTaskBarEnable" };

            // Loaded can fire again when the element re-enters the visual tree, and only a null
            // title is replaced, so a title set in XAML or a deliberately empty one is kept.
            this.Loaded += (s, e) =>
                {
                    if (Title == null)
                    {
                        this.Title = AppLocalizationService.GetLang("Lang_RunSet") as string;
                    }
                };
        }
        #region 属性4个原则
        /// <summary>
        /// 第1步：静态依赖属性声明
        /// </summary>
        public static readonly DependencyProperty IsParamsEditStateProperty =
      DependencyProperty.Register(
          "IsParamsEditState",
          typeof(bool),
          typeof(Root),
          new PropertyMetadata(true));

        /// <summary>
        /// Title defaults to null so that the Loaded handler can tell an unset title from a set
        /// one.
        /// </summary>
        public static readonly DependencyProperty TitleProperty =
        DependencyProperty.Register(
            "Title",
            typeof(String),
            typeof(Root),
            new PropertyMetadata(null));

        public static readonly DependencyProperty ShowTitleProperty =
     DependencyProperty.Register(
         "ShowTitle",
         typeof(bool),
         typeof(Root),
         new PropertyMetadata(false));

        public static readonly DependencyProperty FrontendTopmostAbleProperty =
     DependencyProperty.Register(
         "FrontendTopmostAble",
         typeof(Boolean),
         typeof(Root),
         new PropertyMetadata(false));

        public static readonly DependencyProperty FrontendWindowMoveAbleProperty =
     DependencyProperty.Register(
         "FrontendWindowMoveAble",
         typeof(Boolean),
         typeof(Root),
         new PropertyMetadata(false));

        public static readonly DependencyProperty HideTaskBarEnableProperty =
     DependencyProperty.Register(
         "HideTaskBarEnable",
         typeof(Boolean),
         typeof(Root),
         new PropertyMetadata(false));

        /// <summary>
        /// Parameter editing starts enabled (default true), while the window switches below all
        /// default to false.
        /// </summary>
        public bool IsParamsEditState
        {
            get { return (bool)GetValue(IsParamsEditStateProperty); }
            set { SetValue(IsParamsEditStateProperty, value); }
        }

      
        public string Title
        {
            get
            {
                return (String)GetValue(TitleProperty);
            }
            set
            {
                SetValue(TitleProperty, value);
            }
        }

        public bool ShowTitle
        {
            get
            {
                return (bool)GetValue(ShowTitleProperty);
            }
            set
            {
                SetValue(ShowTitleProperty, value);
            }
        }
        #endregion

        /// <summary>
        /// 前台界面常置顶
        /// </summary>
        public bool FrontendTopmostAble
        {
            get
            {
                return (bool)GetValue(FrontendTopmostAbleProperty);
            }
            set
            {
                SetValue(FrontendTopmostAbleProperty, value);
            }
        }

        /// <summary>
        /// 窗口控件支持移动拖拽
        /// </summary>
        public bool FrontendWindowMoveAble
        {
            get
            {
                return (bool)GetValue(FrontendWindowMoveAbleProperty);
            }
            set
            {
                SetValue(FrontendWindowMoveAbleProperty, value);
            }
        }
        /// <summary>
        /// 隐藏任务栏
        /// </summary>
        public bool HideTaskBarEnable
        {
            get
            {
                return (bool)GetValue(HideTaskBarEnableProperty);
            }
            set
            {
                SetValue(HideTaskBarEnableProperty, value);
            }
        }

        internal static Root Genarate()
        {
            // The as-cast turns a parse result of any other type into null, which callers treat as
            // "no frontend".
            return FrontendWindow.ParseXaml() as Root;
        }

        internal void AutoChangeSizeForSDKMode(WpfSize oldsize,WpfSize newsize)
        {
            // Forwards both sizes unchanged to the base AutoChangeSize, which adjusts the layout
            // for the change from oldsize to newsize.
            this.AutoChangeSize(oldsize, newsize);
        }
    }
}
