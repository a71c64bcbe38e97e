/*
 * Keeps the frontend designer's saved layout in step with module renames and deletions made on the
 * VM side while the designer window is not visible. The layout is XML text stored in the VM
 * solution's UserData under DESIGNERBUFFER. A single shared instance subscribes to solution
 * events. A module action starts a background task that, under _Lock, loads the buffer into a
 * cached string, rewrites or removes the module name in plain attributes and in Base64-encoded
 * special values, and sets IsModifyFromVM. When the solution begins saving, modified text is
 * written back; save, load end and instance changes all end in ReSet, so the next action reloads
 * from UserData.
 */
using Dorderix.Util;
using Apps.Data;
using Apps.Log;
using Apps.UIHelper.Extern;
using FrontendUI.WPF.Controls;
using FrontendUI.WPF.Utility;
using ICSharpCode.WpfDesign;
using ICSharpCode.WpfDesign.PropertyGrid;
using VM.PlatformSDKCS;
using System;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Xml;
using System.Xml.Linq;
using VM.CodeBuild;
using VM.Core;
using VM.Utility;
using VMControls.Interface;

namespace FrontendUI.WPF.Helper
{
    public class SolutionFileHelper
    {
        private const string _DESIGNERBUFFER_KEY = "DESIGNERBUFFER";
        private const string _Const_MultiImageData = "MultiImageData";
        private const string _Const_ColumnsData = "ColumnsData";
        private const string _Const_GridData = "GridData";
        private const string _Const_Document = "Document";
        /// <summary>
        /// True once _tempStrDesingerBuffer holds text read from UserData; ReSet clears it.
        /// </summary>
        private bool _isLoad = false;
        private string _tempStrDesingerBuffer = null;
        /// <summary>
        /// The getter returns a new stream over the UTF-8 bytes of the cached text, or null while
        /// nothing is cached. The setter only reacts to null, which clears the cached text; other
        /// values are ignored.
        /// </summary>
        public MemoryStream SolutionDesignerBufferFromVM
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_tempStrDesingerBuffer))
                {
                    return null;
                }
                MemoryStream memoryStream = new MemoryStream();
                byte[] bytes = Encoding.UTF8.GetBytes(_tempStrDesingerBuffer);
                return new MemoryStream(bytes, 0, bytes.Length, true, true);
            }
            set
            {
                if (value == null)
                {
                    _tempStrDesingerBuffer = string.Empty;
                }
            }
        }
        /// <summary>
        /// Set once any conversion has changed the buffer; SaveDesingerBuffer writes only while it
        /// is true. IsConvertFromVMDoing is true while a background conversion runs.
        /// </summary>
        public bool IsModifyFromVM = false;
        public bool IsConvertFromVMDoing = false;
        public bool IsSolutionDesignerModified = false;
        /// <summary>
        /// Serializes background conversions, saving and ReSet, which all read or replace
        /// _tempStrDesingerBuffer.
        /// </summary>
        public readonly object _Lock = new object();
        private static object syncObj = new object();
        public static SolutionFileHelper instance = null;

        #region Singleton
        /// <summary>
        /// Private so that only GetInstance creates the object. The handlers below call
        /// GetInstance, which returns this same instance once it is stored.
        /// </summary>
        private SolutionFileHelper()
        {
            ((IVmSolution)VmSolution.Instance).ModuleActionEvnetChangedCallBack += SolutionFileHelper_ModuleActionEvnetChanged;

            VmSolution.OnSolutionLoadBeginCallBack += VmSolution_OnSolutionLoadBeginCallBack;
            VmSolution.OnSolutionLoadEndCallBack += VmSolution_OnSolutionLoadEndCallBack;

            VmSolution.OnSolutionSaveBeginCallBack += VmSolution_OnSolutionSaveBeginCallBack;
            VmSolution.OnSolutionSaveEndCallBack += VmSolution_OnSolutionSaveEndCallBack;

            VmSolution.InstanceChanged += VmSolution_InstanceChanged;
        }

        /// <summary>
        /// A new solution instance makes the cached buffer stale, so it is dropped and read again
        /// on the next module action.
        /// </summary>
        private void VmSolution_InstanceChanged(object sender, EventArgs e)
        {
            GetInstance().ReSet();
        }

        private void VmSolution_OnSolutionSaveEndCallBack(object sender, EndEventArgs args)
        {
        }

        /// <summary>
        /// Runs before the VM solution saves, so modified designer text is already in UserData when
        /// the solution is written.
        /// </summary>
        private void VmSolution_OnSolutionSaveBeginCallBack(object sender, ObjectEventArgs args)
        {
            GetInstance().SaveDesingerBuffer();
        }

        /// <summary>
        /// After a load the cached text belongs to the previous solution and is discarded.
        /// </summary>
        private void VmSolution_OnSolutionLoadEndCallBack(object sender, EndEventArgs args)
        {
            GetInstance().ReSet();
        }

        private void VmSolution_OnSolutionLoadBeginCallBack(object sender, ObjectEventArgs args)
        {
        }

        /// <summary>
        /// Removes the static load, save and instance-change subscriptions made in the constructor.
        /// </summary>
        ~SolutionFileHelper()
        {
            VmSolution.OnSolutionLoadBeginCallBack -= VmSolution_OnSolutionLoadBeginCallBack;
            VmSolution.OnSolutionLoadEndCallBack -= VmSolution_OnSolutionLoadEndCallBack;

            VmSolution.OnSolutionSaveBeginCallBack -= VmSolution_OnSolutionSaveBeginCallBack;
            VmSolution.OnSolutionSaveEndCallBack -= VmSolution_OnSolutionSaveEndCallBack;

            VmSolution.InstanceChanged -= VmSolution_InstanceChanged;
        }

        /// <summary>
        /// Creation happens under syncObj, so concurrent first calls still create only one
        /// instance.
        /// </summary>
        public static SolutionFileHelper GetInstance()
        {
            lock (syncObj)
            {
                if (instance == null)
                {
                    instance = new SolutionFileHelper();
                }
                return instance;
            }
        }
        public static SolutionFileHelper Instance
        {
            get
            {
                return GetInstance();
            }
        }
        #endregion

        #region ModuleAction
        /// <summary>
        /// Only ModuleActionEventArgs carry the action and module names; any other event args are
        /// ignored.
        /// </summary>
        private void SolutionFileHelper_ModuleActionEvnetChanged(object sender, EventArgs e)
        {
            ModuleActionEventArgs args = e as ModuleActionEventArgs;
            if (args != null)
            {
                ModuleNameValueChanged(args.ActionName, args.ModuleName, args.NewModuleName);
            }
        }

        /// <summary>
        /// Returns at once; the conversion runs on a thread-pool task, and the caller does not wait
        /// for it.
        /// </summary>
        private void ModuleNameValueChanged(string actionName, string inModuleName, string inNewModuleName)
        {
            #region Condition
            // 参数消息为空
            if (string.IsNullOrWhiteSpace(actionName) || string.IsNullOrWhiteSpace(inModuleName))
            {
                return;
            }
            FrontendWindow designerWin = FrontendWindowInstanceHelper.GetFrontendWindow();
            // 设计窗口可见时不需要转换
            if (designerWin != null && designerWin.Visibility == Visibility.Visible)
            {
                return;
            }
            #endregion
            Task.Run(() =>
            {
                try
                {
                    #region Try
                    // Holding _Lock keeps SaveDesingerBuffer and ReSet from replacing the cached
                    // text during the rewrite. A return inside the lock still runs the finally
                    // block, so IsConvertFromVMDoing is always cleared.
                    lock (_Lock)
                    {
                        IsConvertFromVMDoing = true;
                        LoadDesingerBuffer();
                        // Nothing to convert when UserData holds no designer buffer.
                        if (string.IsNullOrWhiteSpace(_tempStrDesingerBuffer))
                        {
                            return; 
                        }
                        switch (actionName)
                        {
                            // Only ReName, DeleteModule and DeleteProcedure change the buffer; a
                            // rename needs both names, while a delete needs only the module name.
                            case "ReName":
                                string oldName = inModuleName;
                                string newName = inNewModuleName;
                                if (string.IsNullOrWhiteSpace(oldName) || string.IsNullOrWhiteSpace(newName))
                                {
                                    return;
                                }
                                ConvertReName(oldName, newName, ref _tempStrDesingerBuffer);
                                break;
                            case "DeleteModule":
                            case "DeleteProcedure":
                                string delName = inModuleName;
                                if (string.IsNullOrWhiteSpace(delName))
                                {
                                    return;
                                }
                                ConvertDeleteModule(delName, ref _tempStrDesingerBuffer);
                                break;
                            default:
                                break;
                        }
                    }
                    #endregion
                }
                catch (Exception ex)
                {
                    // Failures are logged and swallowed. Because the conversions write to the
                    // field by ref, the cached text keeps whatever edits were made before the
                    // exception.
                    LogHelper.frontedLog.Info(ex);
                }
                finally
                {
                    IsConvertFromVMDoing = false;
                }
            });

            return;
        }

        #region Convert Path
        /// <summary>
        /// Matches name only where it is not part of a longer word, e.g. "Blob1" but not inside "Blob10".
        /// The name is escaped, so regex metacharacters in it match literally.
        /// </summary>
        private static string WholeNamePattern(string name)
        {
            return "(?<!\\w)" + Regex.Escape(name) + "(?!\\w)";
        }
        /// <summary>
        /// Special values are converted first because the plain name cannot be seen inside Base64
        /// text; the whole-name replace afterwards covers the rest of the buffer.
        /// </summary>
        private void ConvertReName(string oldName, string newName, ref string orgTempStrDesingerBuffer)
        {
            SpecialKeyConvert_ReName(oldName, newName, _Const_MultiImageData, ref orgTempStrDesingerBuffer);
            SpecialKeyConvert_ReName(oldName, newName, _Const_ColumnsData, ref orgTempStrDesingerBuffer);
            SpecialKeyConvert_ReName(oldName, newName, _Const_GridData, ref orgTempStrDesingerBuffer);
            SpecialKeyConvert_ReName(oldName, newName, _Const_Document, ref orgTempStrDesingerBuffer);


            string renamePattern = WholeNamePattern(oldName);
            // IsModifyFromVM is set here only when the old name still occurs once the special
            // values are done.
            if (Regex.IsMatch(orgTempStrDesingerBuffer, renamePattern))
            {
                // Whole-name replace: a name that is part of a longer name is left alone,
                // e.g. "Blob1" inside "Blob10".
                orgTempStrDesingerBuffer = Regex.Replace(orgTempStrDesingerBuffer, renamePattern, m => newName);
                if (!IsModifyFromVM)
                {
                    IsModifyFromVM = true;
                }
            }
        }

        /// <summary>
        /// The module is first removed from the decoded content of the special values. Then every
        /// remaining text that mentions it is cut out, repeating until the name no longer occurs.
        /// </summary>
        private void ConvertDeleteModule(string moduleName, ref string orgTempStrDesingerBuffer)
        {
            SpecialKeyConvert_DeleteModule(moduleName, _Const_MultiImageData, ref orgTempStrDesingerBuffer);
            SpecialKeyConvert_DeleteModule(moduleName, _Const_ColumnsData, ref orgTempStrDesingerBuffer);
            SpecialKeyConvert_DeleteModule(moduleName, _Const_Document, ref orgTempStrDesingerBuffer);

            // 删除包含模组路径的字符串
            string wholeName = WholeNamePattern(moduleName);
            while (Regex.IsMatch(orgTempStrDesingerBuffer, wholeName))
            {
                // The pattern has three alternatives. The first is an attribute whose value
                // contains the name with no ';' around it, removed together with any attributes
                // directly after it. The second is that attribute alone. The third is one
                // ';'-separated segment plus its trailing ';'. Deleting Mod, for example, turns
                // Path="A.x;Mod.y;B.z" into Path="A.x;B.z" and removes Src="Mod.out" whole.
                string strPattern = "(\\b\\w+=\"[^;\"]*" + wholeName + "[^;\"]*\"(\\s+\\w+=\"[^\"]*\"){0,})|"
                    + "(\\b\\w+=\"[^;\"]*" + wholeName + "[^;\"]*\")" + "|" + "([^;\"]*" + wholeName + "[^;\"]*;?)";
                orgTempStrDesingerBuffer = Regex.Replace(orgTempStrDesingerBuffer, strPattern, "");

                if (!IsModifyFromVM)
                {
                    IsModifyFromVM = true;
                }
            }
        }

        /// <summary>
        /// 对Image 控件要进行值重新转化
        /// </summary>
        private void SpecialKeyConvert_DeleteModuleForImageControl(string keyName, int idxStart0)
        {
            #region Condition
            // 参数消息为空
            if (string.IsNullOrWhiteSpace(keyName) || idxStart0 < 0 || string.IsNullOrWhiteSpace(_tempStrDesingerBuffer))
            {
                return;
            }
            #endregion
            if (keyName.StartsWith("ImageSourceInfo="))
            {
                int idxStartLT = _tempStrDesingerBuffer.LastIndexOf("<", idxStart0);
                int idxEndWithGM = _tempStrDesingerBuffer.IndexOf("/>", idxStartLT);
                string str = _tempStrDesingerBuffer.Substring(idxStartLT, idxEndWithGM - idxStartLT + 2);

                string strConvert = str;
                if (!string.IsNullOrWhiteSpace(str) && str.StartsWith("<controls:ImageControl"))
                {
                    strConvert = strConvert.Replace(keyName, "");
                    string findKey = "ShapeObjectPath=";
                    string findValue = GetValueStringFromKey(strConvert, findKey);
                    if (!string.IsNullOrWhiteSpace(findValue))
                    {
                        strConvert = strConvert.Replace(findValue, "");
                    }

                    findKey = "LayerOverlayInfo1=";
                    findValue = GetValueStringFromKey(strConvert, findKey);
                    if (!string.IsNullOrWhiteSpace(findValue))
                    {
                        strConvert = strConvert.Replace(findValue, "");
                    }

                    findKey = "LayerOverlayInfo2=";
                    findValue = GetValueStringFromKey(strConvert, findKey);
                    if (!string.IsNullOrWhiteSpace(findValue))
                    {
                        strConvert = strConvert.Replace(findValue, "");
                    }

                    findKey = "LayerOverlayInfo3=";
                    findValue = GetValueStringFromKey(strConvert, findKey);
                    if (!string.IsNullOrWhiteSpace(findValue))
                    {
                        strConvert = strConvert.Replace(findValue, "");
                    }
                }
                _tempStrDesingerBuffer = _tempStrDesingerBuffer.Replace(str, strConvert);

            }

        }

        /// <summary>
        /// Returns the key together with its quoted value. For ShapeObjectPath= in a="1"
        /// ShapeObjectPath="x;y", it returns ShapeObjectPath="x;y". The closing-quote search starts
        /// one past the key to skip the opening quote, and an absent key gives an empty string.
        /// </summary>
        private static string GetValueStringFromKey(string sourceStr, string findKey)
        {
            string findValue = string.Empty;
            int keyLen = findKey.Length;
            int idxStart = sourceStr.IndexOf(findKey);
            if (idxStart > -1)
            {
                int idxEnd = sourceStr.IndexOf("\"", idxStart + keyLen + 1);
                findValue = sourceStr.Substring(idxStart, idxEnd - idxStart + 1);
            }
            return findValue;
        }

        private void SpecialKeyConvert_DeleteModule(string moduleName, string constKey, ref string orgTempStrDesingerBuffer)
        {
            // The loop consumes this copy, deleting each key/value pair once handled so the next
            // IndexOf finds the next one; the real edits go to orgTempStrDesingerBuffer.
            string tempDesignBuffer1 = string.Copy(orgTempStrDesingerBuffer);
            string wholeName = WholeNamePattern(moduleName);

            while (tempDesignBuffer1.Contains(constKey + "=\""))
            {
                string value = string.Empty;

                // constKey.Length + 2 skips the key and the =" after it. For ColumnsData, which
                // has 11 characters, the value starts 13 characters after the match and ends
                // before the next quote.
                int idxStartComponentV = tempDesignBuffer1.IndexOf(constKey + "=\"");
                int idxEndComponentV = tempDesignBuffer1.IndexOf("\"", idxStartComponentV + constKey.Length + 2);
                value = tempDesignBuffer1.Substring(idxStartComponentV + constKey.Length + 2, idxEndComponentV - (idxStartComponentV + constKey.Length + 2));

                // 删除特殊键值对
                tempDesignBuffer1 = tempDesignBuffer1.Replace(constKey + "=\"" + value + "\"", "");

                string valueConvert = string.Empty;
                if (constKey == _Const_MultiImageData)
                {
                    // The decoded text has its first character dropped before being parsed as XML
                    // into the item collection.
                    ExpandableCollection<DataMultiImageItem> dc = SerializationHelper.DeSerialization<ExpandableCollection<DataMultiImageItem>>(XElement.Parse(Base64Helper.Base64StringToString(value).Substring(1)));
                    if (dc != null)
                    {
                        foreach (var dataMultiImageItem in dc)
                        {
                            // If an item's image source refers to the module, all of that item's
                            // image bindings are cleared. Otherwise each overlay and the shape
                            // path are checked on their own.
                            if (!string.IsNullOrWhiteSpace(dataMultiImageItem.ImageSourceInfo) && Regex.IsMatch(dataMultiImageItem.ImageSourceInfo, wholeName))
                            {
                                dataMultiImageItem.ImageSourceInfo = null;
                                dataMultiImageItem.LayerOverlayInfo1 = null;
                                dataMultiImageItem.LayerOverlayInfo2 = null;
                                dataMultiImageItem.LayerOverlayInfo3 = null;
                                dataMultiImageItem.ShapeObjectPath = null;
                            }
                            if (!string.IsNullOrWhiteSpace(dataMultiImageItem.LayerOverlayInfo1) && Regex.IsMatch(dataMultiImageItem.LayerOverlayInfo1, wholeName))
                            {
                                dataMultiImageItem.LayerOverlayInfo1 = null;
                            }
                            if (!string.IsNullOrWhiteSpace(dataMultiImageItem.LayerOverlayInfo2) && Regex.IsMatch(dataMultiImageItem.LayerOverlayInfo2, wholeName))
                            {
                                dataMultiImageItem.LayerOverlayInfo2 = null;
                            }
                            if (!string.IsNullOrWhiteSpace(dataMultiImageItem.LayerOverlayInfo3) && Regex.IsMatch(dataMultiImageItem.LayerOverlayInfo3, wholeName))
                            {
                                dataMultiImageItem.LayerOverlayInfo3 = null;
                            }
                            string objectPath = dataMultiImageItem.ShapeObjectPath;
                            if (!string.IsNullOrWhiteSpace(objectPath))
                            {
                                if (Regex.IsMatch(objectPath, wholeName))
                                {
                                    // ShapeObjectPath is ';'-separated. Segments naming the module
                                    // and empty segments are dropped and the rest are rejoined.
                                    // Deleting Mod turns "A.x;Mod.y;B.z" into "A.x;B.z;", which is
                                    // then trimmed to "A.x;B.z".
                                    string[] objectPathArray = objectPath?.Split(';');
                                    if (objectPathArray != null)
                                    {
                                        int objectPathArrayCount = objectPathArray.Count();
                                        if (objectPathArrayCount > 0)
                                        {
                                            string objectPathArrayNew = string.Empty;
                                            for (int i = 0; i < objectPathArrayCount; i++)
                                            {
                                                string objectPathArray1 = objectPathArray[i];
                                                if (!string.IsNullOrWhiteSpace(objectPathArray1))
                                                {
                                                    if (Regex.IsMatch(objectPathArray1, wholeName))
                                                    {
                                                        objectPathArray[i] = string.Empty;
                                                    }
                                                    else
                                                    {
                                                        objectPathArrayNew += objectPathArray1 + ";";
                                                    }
                                                }
                                            }
                                            if (!string.IsNullOrWhiteSpace(objectPathArrayNew))
                                            {
                                                objectPathArrayNew = objectPathArrayNew.Trim(';');
                                            }
                                            dataMultiImageItem.ShapeObjectPath = objectPathArrayNew;
                                        }

                                    }
                                }
                            }
                        }
                        // The edited collection is serialized back to XML and Base64 so that it
                        // can take the place of the old encoded text.
                        valueConvert = Base64Helper.String2Base64(SerializationHelper.ToXml(dc, true));
                        dc = null;
                    }
                }
                else if (constKey == _Const_ColumnsData)
                {
                    ExpandableCollection<DataColumnItem> dc = SerializationHelper.DeSerialization<ExpandableCollection<DataColumnItem>>(XElement.Parse(Base64Helper.Base64StringToString(value).Substring(1)));
                    if (dc != null)
                    {
                        foreach (var dataColumnItem in dc)
                        {
                            if (!string.IsNullOrWhiteSpace(dataColumnItem.BindingPath) && Regex.IsMatch(dataColumnItem.BindingPath, wholeName))
                            {
                                dataColumnItem.BindingPath = null;
                            }
                        }
                        valueConvert = Base64Helper.String2Base64(SerializationHelper.ToXml(dc, true));
                        dc = null;
                    }
                }
                else if (constKey == _Const_Document)
                {
                    try
                    {
                        // A Document value holds a nested designer buffer, so the full deletion,
                        // including its own special values, runs on the decoded text.
                        string tempOrgTempStrDesingerBuffer = Base64Helper.Base64StringToString(value);
                        ConvertDeleteModule(moduleName, ref tempOrgTempStrDesingerBuffer);
                        valueConvert = Base64Helper.String2Base64(tempOrgTempStrDesingerBuffer);
                    }
                    catch (Exception ex)
                    {

                        LogHelper.frontedLog.Info(ex);
                        valueConvert = value;
                    }

                }

                // The old encoded text is replaced wherever it occurs; valueConvert stays empty
                // when decoding yields null, so the value is then removed, and keeps the old value
                // when the nested conversion throws.
                orgTempStrDesingerBuffer = orgTempStrDesingerBuffer.Replace(value, valueConvert);

                // The flag is set for every special value found, whether or not its content
                // referred to the module.
                if (!IsModifyFromVM)
                {
                    IsModifyFromVM = true;
                }
            }
            tempDesignBuffer1 = null;
        }

        private void SpecialKeyConvert_ReName(string oldName, string newName, string constKey, ref string orgTempStrDesingerBuffer)
        {
            // Uses the same scan as SpecialKeyConvert_DeleteModule. A consumed copy locates each
            // encoded value, which is decoded, renamed, re-encoded and swapped into the real
            // buffer.
            string tempDesignBuffer1 = string.Copy(orgTempStrDesingerBuffer);
            while (tempDesignBuffer1.Contains(constKey + "=\""))
            {
                string value = string.Empty;

                int idxStartComponentV = tempDesignBuffer1.IndexOf(constKey + "=\"");
                int idxEndComponentV = tempDesignBuffer1.IndexOf("\"", idxStartComponentV + constKey.Length + 2);
                value = tempDesignBuffer1.Substring(idxStartComponentV + constKey.Length + 2, idxEndComponentV - (idxStartComponentV + constKey.Length + 2));
                string convertValue = Base64Helper.Base64StringToString(value);

                // 删除特殊键值对
                tempDesignBuffer1 = tempDesignBuffer1.Replace(constKey + "=\"" + value + "\"", "");
                // A Document value holds a nested designer buffer and gets the full rename,
                // including its own special values; other keys need only the whole-name replace.
                if (constKey == _Const_Document)
                {
                    ConvertReName(oldName, newName, ref convertValue);
                }
                else
                {
                    convertValue = Regex.Replace(convertValue, WholeNamePattern(oldName), m => newName);
                }


                string valueConvert = Base64Helper.String2Base64(convertValue);
                orgTempStrDesingerBuffer = orgTempStrDesingerBuffer.Replace(value, valueConvert);

                if (!IsModifyFromVM)
                {
                    IsModifyFromVM = true;
                }
            }
            tempDesignBuffer1 = null;
        }
        #endregion

        #region save load
        /// <summary>
        /// Reads UserData at most once per ReSet, unless IsSolutionDesignerModified is true, which
        /// forces a fresh read.
        /// </summary>
        private void LoadDesingerBuffer()
        {
            #region Condition
            // 已加载数据 并且编辑没有被修改过                                                                                          
            if (_isLoad && !IsSolutionDesignerModified)
            {
                return;
            }
            #endregion

            MemoryStream memoryStream = null;
            byte[] value = ((VmModule)VmSolution.Instance).UserData[_DESIGNERBUFFER_KEY];
            // This must mirror the UTF8GetBytesPadZero call in SaveDesingerBuffer, which adds the
            // trailing byte left out here.
            if (value != null)
            {
                // 去除自动补0
                memoryStream = new MemoryStream(value, 0, value.Length - 1, true, true);
            }
            if (memoryStream == null)
            {
                return;
            }
            // Parsing through XmlDocument and keeping OuterXml turns the stored bytes into one XML
            // string, which the regex conversions then edit.
            XmlDocument doc = new XmlDocument();
            using (var reader = XmlReader.Create(memoryStream))
            {
                memoryStream = null;
                doc.Load(reader);
                _tempStrDesingerBuffer = doc.OuterXml.ToString();
            }
            _isLoad = true;
            IsSolutionDesignerModified = false;
        }

        /// <summary>
        /// Waits on _Lock for any running conversion and writes only when a conversion changed the
        /// text, then calls ReSet. ReSet's own lock on _Lock does not block, because the lock is
        /// re-entrant on the same thread.
        /// </summary>
        public void SaveDesingerBuffer()
        {
            lock (_Lock)
            try
            {
                if (!IsModifyFromVM)
                {
                    return;
                }
                #region Condition
                if (string.IsNullOrWhiteSpace(_tempStrDesingerBuffer))
                {
                    return;
                }
                #endregion

                // The text is stored as UTF-8, with the padding byte that LoadDesingerBuffer
                // strips on the next read.
                MemoryStream memoryStream = new MemoryStream();
                byte[] bytes = Encoding.UTF8.GetBytes(_tempStrDesingerBuffer);
                memoryStream = new MemoryStream(bytes, 0, bytes.Length, true, true);

                // 增加自动补0
                ((VmModule)VmSolution.Instance).UserData[_DESIGNERBUFFER_KEY] = StringUtil.UTF8GetBytesPadZero(memoryStream.ToArray());
                // Clearing the cache after writing makes the next module action read the saved
                // data back from UserData.
                ReSet();
            }
            catch (Exception ex)
            {
                // An exception before ReSet leaves IsModifyFromVM set, so the next save writes
                // again.
                LogHelper.frontedLog.Info(ex);
            }
        }
        #endregion
        /// <summary>
        /// Drops the cached text and clears every flag, so the next conversion reads UserData
        /// again.
        /// </summary>
        private void ReSet()
        {
            lock (_Lock)
            {
                _isLoad = false;
                IsModifyFromVM = false;
                _tempStrDesingerBuffer = string.Empty;
                IsSolutionDesignerModified = false;
            }
        } 
        #endregion
    }
}
