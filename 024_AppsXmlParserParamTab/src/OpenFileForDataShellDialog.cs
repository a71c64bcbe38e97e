/*
 * File parameter for model scripts with a fixed localized filter. Applying a path also runs the
 * txtOutputParams bottom command in each tab of the owning AlgorithmTabRoot and shows the success
 * message only if that run reports true.
 */
using System;
using System.Windows;
using Apps.Localization;
using Apps.Log;
using DirectoryBrowser;
using Microsoft.Win32;
using Mvvm.Commands;
using VM.Controls;
using VM.Utility.SingleInstance;
using VM.Utility;
using VM.Core;

namespace Apps.XmlParser.ParamTab
{
	public class OpenFileForDataShellDialog : OpenFileDialog
	{
		public override string FilterName
		{
			get
			{
				return AppLocalizationService.GetLang("Lang_ModelScriptFilter");
			}
		}

		protected override void ValueChangedCmdExecute()
		{
			if (this.CurValueA == null)
				return;

			try
			{
				if (this.SetParamUnit() != 0)
				{
					DorderixMessageBox.Show(@"Lang_FileNameSetFail", @"Lang_ModuErrtoDataSet", MessageIcons.Error,true);
                    return;
				}

				// result reflects the last tab that has a txtOutputParams command. ExecuteFunction
				// must return a boxed bool, or the cast throws into the catch below. PreExecuteRun
				// runs even when result is false; only the success message is withheld.
				bool result = true;
				AlgorithmTabRoot root = this.GetTopBaseNode() as AlgorithmTabRoot;
				object txtOutputParams = null;
				if (root != null)
				{
					foreach (Tab tab in root.Tabs)
					{
						IBottomCommand ccb = tab.FindBaseNodeByName("txtOutputParams") as IBottomCommand;
						txtOutputParams = tab.FindBaseNodeByName("shellOutputParams");
						
						if (ccb != null)
						{
							result = (bool)ccb.ExecuteFunction(true);
						}
					}

				}
				if (result)
				{
					DorderixMessageBox.Show(AppLocalizationService.GetLang("Lang_SetSuc"), MessageIcons.Success);//打开模型文件成功
				}
				this.PreExecuteRun();
			}
			catch (Exception exception)
			{
				String[] args = { AppLocalizationService.GetLang("Lang_SysErr"), ":", exception.Message };
                DorderixMessageBox.Show(AppLocalizationService.GetLang("Lang_FileOpenFail"), args, VM.Controls.MessageIcons.Error);
			}
		}
	}
}
