/*
 * Applies a user's choice of data source to a module parameter through the module's
 * ParamSubManager. Operate expects Params[0] to be the ButtonSelecter being edited and Params[1]
 * to be the chosen filter text. It reads the previous IO name from the selecter's drop-open setter
 * and binds the parameter path given in ExtraParams[0]. An empty choice removes the binding.
 * Otherwise the text is classified as a constant, the external IO, or a node output with an
 * optional index, and the matching subscription call is made. A failed subscription shows a
 * warning and clears the selecter's CurValueA.
 */
using Apps.Interface;
using System;
using System.Collections.Generic;
using System.Linq;
using Apps.XmlParser;
using VM.Controls;
using VM.Core;
using VM.PlatformSDKCS;

namespace Apps.XmlParser.ParamTab
{
    public class SetModuleParamBindOperation : IOperation
    {
        /// <summary>
        /// This is the longest filter text accepted. Longer input shows an error that states this
        /// limit, and nothing is bound.
        /// </summary>
        private const int filterStrLen = 64;
        public bool Working
        {
            get { return _Working; }
        }

        public Setter Executor
        {
            get;
            set;
        }

        private bool IsShellModule = false;
        public string TargetName = "";

        private bool _Working = false;

        public SetModuleParamBindOperation(string TName)
        {
            TargetName = TName;
        }

        public void Operate(object[] Params, string[] ExtraParams)
        {
            if (ExtraParams == null)
                return;
            // Nothing happens without a ButtonSelecter in Params[0]. A Params[1] that is not a
            // string counts as an empty choice and deletes the binding.
            ButtonSelecter parentItem = Params[0] as ButtonSelecter;
            if (parentItem == null)
                return;
            // The old IO name is passed to every delete and set call below.
            string oldIOname = parentItem.DropOpenSetterA.OperationParamsA;
            string curFilterName = Params[1] as string;
            IOwner tab = parentItem.GetTopBaseNode() as IOwner;
            VmModule node;
            // Nothing is done unless the top node's owner is a VmModule and ExtraParams holds a
            // path.
            if (tab?.Owner is VmModule)
            {
                node = tab?.Owner as VmModule;
                if (ExtraParams.Length > 0)
                {
                    string ioItemPathName = ExtraParams[0];                   
                    bool DelSubOK = true;
                    // A delete never reports failure to the user; only set calls are checked at
                    // the end.
                    bool NeedCheckSubResult = true;
                    if (string.IsNullOrEmpty(curFilterName)) //取消订阅
                    {
                        NeedCheckSubResult = false;
                        DelSubOK = node.ParamSubManager.DelModuleParamBinding(ioItemPathName, oldIOname);
                    }
                    else
                    {
                        // For example, a 65-character filter is rejected with a message that lists
                        // the limit 64.
                        if (curFilterName.Length > filterStrLen)
                        {
                            string[] tips = new[]
                            {
                                Localization.AppLocalizationService.GetLang("Lang_ContentTooLarge"),
                                Localization.AppLocalizationService.GetLang("长度上限"), filterStrLen.ToString()
                            };
                            DorderixMessageBox.Show(Localization.AppLocalizationService.GetLang("Lang_Err"), tips, MessageIcons.Error);
                            return;
                        }
                        // Numbers and constants bind as constants. The two TRIGGER_STRING names
                        // are the exception: they go on to the external-IO and node branches.
                        bool IsConstNumber = (MathHelper.IsNumber(curFilterName) || MathHelper.IsConst(curFilterName)) && curFilterName != "TRIGGER_STRING" && curFilterName != "TRIGGER_STRING[]";
                        if (IsConstNumber)
                        {
                            // The raw filter text is passed as the constant value.
                            DelSubOK = node.ParamSubManager.SetModuleParamBinding(ioItemPathName, oldIOname, VM.PlatformSDKCS.QualavexSdkDefine.QUALAVEX_ENUM_SUBSCRIBE_VAR_TYPE.QUALAVEX_SUBSCRIBE_VAR_CONST, curFilterName);                            
                        }
                        else if (curFilterName.Equals(VmSolution.ExternIO.Name + "[]") || curFilterName == VmSolution.ExternIO.Name)
                        {
                            // The external IO matches with or without a trailing "[]", and in both
                            // cases it binds under its bare name.
                            DelSubOK = node.ParamSubManager.SetModuleParamBinding(ioItemPathName, oldIOname, 
                                QualavexSdkDefine.QUALAVEX_ENUM_SUBSCRIBE_VAR_TYPE.QUALAVEX_SUBSCRIBE_VAR_EXTERN, 
                                varName: VmSolution.ExternIO.Name);
                        }
                        else
                        {
                            string tempStr = "";
                            // An index suffix is split off here. For example, "Mod.Out[3]" gives
                            // curFilterName "Mod.Out" and tempStr "3". A '[' at position 0 is not
                            // treated as an index.
                            int start = curFilterName.IndexOf('[', 0);
                            if (start > 0)
                            {
                                tempStr = curFilterName.Substring(start); tempStr = tempStr.Replace("[", "").Replace("]", "");
                                curFilterName = curFilterName.Remove(curFilterName.IndexOf('[', 0));
                            }
                            // The output is resolved relative to the module first and then as a
                            // solution-wide path. If both lookups fail, an error is shown and
                            // nothing is bound.
                            VmIO outIo = VmModuleExtern.GetIoByPathFromAround(node, curFilterName);
                            if(outIo == null)
                            {
                                outIo = VmSolution.Instance[curFilterName] as VmIO; //给码流用的
                            }
                            if (outIo == null)
                            {
                                DorderixMessageBox.Show(Localization.AppLocalizationService.GetLang("Lang_Err"),
                                    Localization.AppLocalizationService.GetLang("Lang_Subscribe_Nodata"), VM.Controls.MessageIcons.Error, true);
                                return;
                            }
                            // An index that contains a dot is itself an IO path, so it is bound
                            // with the NODE index type, passing the index IO's name and its root
                            // ID. For example, "Mod.Out[Cnt.Idx]" uses Cnt.Idx as the index.
                            if (tempStr.Contains('.'))
                            {
                                VmIO bindIndex = VmModuleExtern.GetIoByPathFromAround(node, tempStr);
                                if (bindIndex == null)
                                {
                                    DorderixMessageBox.Show(Localization.AppLocalizationService.GetLang("Lang_Err"),
                                        Localization.AppLocalizationService.GetLang("Lang_Subscribe_Nodata"), MessageIcons.Error, true);
                                    return;
                                }
                                DelSubOK = node.ParamSubManager.SetModuleParamBinding(ioItemPathName, oldIOname, 
                                    QualavexSdkDefine.QUALAVEX_ENUM_SUBSCRIBE_VAR_TYPE.QUALAVEX_SUBSCRIBE_VAR_NODE, 
                                    moduleUid: outIo.Root.ID,
                                    varName: outIo.Name,
                                    indexType: QualavexSdkDefine.QUALAVEX_ENUM_SUBSCRIBE_INDEX_TYPE.QUALAVEX_SUBSCRIBE_INDEX_NODE, 
                                    bindName: bindIndex.Name, bindUid: bindIndex.Root.ID);
                            }
                            else if (MathHelper.IsNumber(tempStr))
                            {
                                // A numeric index such as "3" is bound as a constant index.
                                DelSubOK = node.ParamSubManager.SetModuleParamBinding(ioItemPathName, oldIOname, 
                                    QualavexSdkDefine.QUALAVEX_ENUM_SUBSCRIBE_VAR_TYPE.QUALAVEX_SUBSCRIBE_VAR_NODE, 
                                    "", outIo.Root.ID,
                                    outIo.Name, 
                                    QualavexSdkDefine.QUALAVEX_ENUM_SUBSCRIBE_INDEX_TYPE.QUALAVEX_SUBSCRIBE_INDEX_CONST,
                                    tempStr);
                            }
                            else
                            {
                                // When no usable index exists (none was given, or it is neither a
                                // path nor a number), the whole output is bound with the index
                                // "All".
                                DelSubOK = node.ParamSubManager.SetModuleParamBinding(ioItemPathName, oldIOname,
                                    QualavexSdkDefine.QUALAVEX_ENUM_SUBSCRIBE_VAR_TYPE.QUALAVEX_SUBSCRIBE_VAR_NODE, 
                                    "", outIo.Root.ID,
                                    outIo.Name,
                                    QualavexSdkDefine.QUALAVEX_ENUM_SUBSCRIBE_INDEX_TYPE.QUALAVEX_SUBSCRIBE_INDEX_FRONT, 
                                    "All");
                            }                         
                        }
                    }
                    // DelSubOK holds the result of whichever set call ran. On failure, a warning
                    // is shown and CurValueA is cleared without triggering.
                    if (!DelSubOK && NeedCheckSubResult)
                    {
                        DorderixMessageBox.Show(Localization.AppLocalizationService.GetLang("订阅失败"), MessageIcons.Warning, false);                       
                        parentItem.SetPropertyValueByNameNotrigger("CurValueA", null);
                    }
                }
            }
        }

        private bool CheckValue(string val,string paramType)
        {
            try
            {
                if(string.IsNullOrEmpty(paramType))
                {
                    return true;
                }
                string[] arr = paramType.Split(';');
                foreach (string item in arr)
                {
                    switch (item)
                    {
						case "string":
							return true;
						case "int":
							int result;
							bool t1 = Int32.TryParse(val, out result);
							if (t1)
							{
								return true;
							}
							break;
						case "float":
							float result2;
							bool t2 = float.TryParse(val,out result2);
							if(t2)
							{
								return true;
							}
							break;
						case "double":
							double result3;
							bool t3 = double.TryParse(val, out result3);
							if (t3)
							{
								return true;
							}
							break;
					}
                }
            }
            catch (Exception)
            {
               return false;
            }
            return false;
        }



        public void ReOperate()
        {

        }

        public void GetOriginalValue()
        {

        }

    }
}
