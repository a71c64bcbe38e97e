/*
 * Boolean parameter items that read and write a module parameter by Name through the platform
 * module manager. BooleanBx takes the first piece of the '$'-separated reply as the value and
 * marks the item Normal or Error. Its SetParamUnit writes only while the item is Normal. BooleanLx
 * instead writes the value as binary data to ConnectIP and then refreshes the whole tab.
 */
using System;
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Controls;

namespace Apps.XmlParser.ParamTab
{
    /// <summary>
    /// 参数绑定画面bool
    /// </summary>
    public class BooleanBx : Boolean
    {
        public override string DisplayType
        {
            get { return "Boolean"; }
        }

        public override bool NeedInit
        {
            get { return true; }
        }

        /// <summary>
        /// 获取算法参数值
        /// </summary>
        /// <returns></returns>
        public override int GetParamUnit()
        {
            // Reset before each read, so a read that succeeds clears an earlier failure that would
            // otherwise block SetParamUnit.
            MyItemState = Apps.Data.ItemState.Normal;

            var curModule = GetVmModule();
            string paramValue = string.Empty;
            if (curModule != null)
            {
                try
                {
                    VM.PlatformSDKCS.ServerSDKManager.serverSDKManager.mModuleManager.GetParamValue(curModule.ID, Name, ref paramValue, false);
                }
                catch
                {
                    MyItemState = Apps.Data.ItemState.Error;
                    return -1;
                }
            }

            // Without a module, paramValue stays empty, so nothing changes and 0 is returned. The
            // first piece must parse with Convert.ToBoolean, and "NULL" is read as false. For
            // example, "True$x" sets the value to true.
            string[] strInfoList = paramValue.Split('$');
            if (strInfoList[0].Length >= 1)
            {
                if (strInfoList[0] == "NULL")
                {
                    strInfoList[0] = "False";
                }

                bool newValue = Convert.ToBoolean(strInfoList[0]);
                if (CurValueA != newValue)
                {
                    OldValue = newValue.ToString();
                    CurValueA = newValue;
                }
            }

            return 0;
        }

        /// <summary>
        /// 更新算法参数
        /// </summary>
        /// <returns>成功：0；失败：小于0</returns>
        public override int SetParamUnit()
        {
            // An item left in Error refuses to write until GetParamUnit resets its state. Only
            // VmException is caught, and a missing module counts as success.
            if (this.MyItemState == Apps.Data.ItemState.Normal)
            {
                var curModule = GetVmModule();
                if (curModule != null)
                {
                    try
                    {
                        VM.PlatformSDKCS.ServerSDKManager.serverSDKManager.mModuleManager.SetParamValue(curModule.ID, Name, Value, true);
                    }
                    catch (VM.PlatformSDKCS.VmException ex)
                    {
                        Apps.Log.LogHelper.Error("设置失败：" + Name + " " + ex.errorCode + " " + ex.errorMessage);
                        MyItemState = Apps.Data.ItemState.Error;
                        return -1;
                    }
                }

                return 0;
            }
            else
                return -1;
        }
    }

    /// <summary>
    /// 参数绑定画面bool
    /// </summary>
    public class BooleanLx : BooleanBx
    {
        public override int SetParamUnit()
        {
            if (this.MyItemState == Apps.Data.ItemState.Normal)
            {
                var curModule = GetVmModule();

                if (curModule != null)
                {
                    // Sends Value as bytes from StringUtil.UTF8GetBytesPadZero to the ConnectIP
                    // binary entry, with 60000u as the last argument.
                    var hr = VM.PlatformSDKCS.ServerSDKManager.serverSDKManager.mModuleManager.SetBinaryData(curModule.ID, "ConnectIP", Dorderix.Util.StringUtil.UTF8GetBytesPadZero(this.Value), 60000u);
                    // A non-zero result is shown and logged, but the tab is still refreshed and 0
                    // returned. Only a non-Normal state yields -1.
                    if (hr != 0)
                    {
                        VM.Controls.DorderixMessageBox.Show(Apps.Localization.AppLocalizationService.GetLang("Lang_CamLinkFail"), VM.Controls.MessageIcons.Error, false);
                        Apps.Log.LogHelper.Error("相机连接失败 ," + hr);
                    }
                }

                (GetTopBaseNode() as AlgorithmTabRoot).GetItemsValueUnit();
                return 0;
            }
            else
                return -1;
        }
    }
}
