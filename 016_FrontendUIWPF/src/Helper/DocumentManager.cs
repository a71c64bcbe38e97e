/*
 * Keeps the designer's XML in memory as three streams: a solution copy, a temporary copy and a
 * designer copy. Each stream has an MD5 string that is recomputed whenever it is set, so NeedSave
 * and NeedSaveForDesigner can tell whether the temporary copy differs from the other two.
 * Construction runs LoadSolutionDesigner. Depending on the IsRunBackground and IsAutoLoadPath
 * settings, it either takes the solution copy from the VM solution's user data (falling back to
 * the default designer file), or runs Init to load and normalise that file. Setting the solution
 * copy through its property also mirrors it into the solution's user data under one key, and every
 * getter rewinds its stream to position 0 before returning it.
 */
using Dorderix.Util;
using Apps.Log;
using System;
using System.IO;
using System.Text;
using System.Xml;
using VM.Core;
using VM.PlatformSDKCS;
using VM.Utility;
using GateWay.Localization;

namespace FrontendUI.WPF.Helper
{
    /// <summary>
    /// Designer 文档管理
    /// </summary>
    public class DocumentManager
    {
        /// <summary>
        /// MD5 of the copy treated as the designer's saved file; NeedSaveForDesigner compares the
        /// temporary MD5 against it.
        /// </summary>
        private string _dmd5;

        /// <summary>
        /// Key值
        /// </summary>
        public const string SolutionDesignerKey = "DefaultDesigner";
        /// <summary>
        /// MD5 of the solution copy; it is set together with _solutionxml and compared by NeedSave.
        /// </summary>
        private string _smd5;
        /// <summary>
        /// MD5 of the temporary copy; while it is empty, both NeedSave checks return false.
        /// </summary>
        private string _tmd5;

        private static DocumentManager _instance;
        private MemoryStream _tempxml;
        private MemoryStream _solutionxml;
        private MemoryStream _designxml;
        private byte[] _defaultSubBuffer;
        /// <summary>
        /// Key under which the solution copy's bytes are stored in, and read from, the VM
        /// solution's user data.
        /// </summary>
        private const string DESIGNERBUFFER_KEY = "DESIGNERBUFFER";

        #region -- 构造 --

        /// <summary>
        /// Loading happens here, so constructing the manager reads configuration and may read
        /// files. A setting that fails int.Parse or bool.Parse in LoadSolutionDesigner throws out
        /// of the constructor.
        /// </summary>
        private DocumentManager()
        {
            LoadSolutionDesigner();
        }

        #endregion -- 构造 --

        /// <summary>
        /// 子流程ToolBox的buffer
        /// </summary>
        public byte[] DefaultSubBuffer
        {
            get
            {
                // Read from disk on first access and cached after that. The path is joined by
                // plain concatenation, so GetCurrentPath must end with a separator.
                return _defaultSubBuffer ?? (_defaultSubBuffer = File.ReadAllBytes(CurrentPathHelper.Instance.GetCurrentPath() + @"myLibs\FrontendUI.WPF\Config\DefaultSubDesign.xaml"));
            }
        }

        /// <summary>
        /// 导入真正的方案数据
        /// </summary>
        public void LoadSolutionDesigner()
        {
            #region 加载缓存流程方案

            // When IsRunBackground is 1, this branch returns before IsAutoLoadPath is read. A
            // non-integer value throws here, outside any try.
            string isRunBackground = ConfigurationHelper.GetConfig("IsRunBackground");
            if (!string.IsNullOrWhiteSpace(isRunBackground))
            {
                if (int.Parse(isRunBackground) == 1)
                {
                    //通过暂存区获取Designer的buffer
                    if (SolutionDesignerBuffer == null)
                    {
                        // Reading SolutionDesignerBuffer first tries the solution's user data.
                        // Only if that yields null is the default file loaded as raw bytes,
                        // without the XML normalisation that Init applies.
                        byte[] buffer = File.ReadAllBytes(DefaultDesignerPath);
                        MemoryStream memoryStream = new MemoryStream(buffer, 0, buffer.Length, true, true);
                        // The setter also computes _smd5 and writes these bytes back to the
                        // solution's user data.
                        SolutionDesignerBuffer = memoryStream;
                    }
                    ////获取md5标记
                    _dmd5 = Base64Helper.GetMd5(SolutionDesignerBuffer);
                    // Returning here skips the completion log at the end. _dmd5 was just set to
                    // the solution copy's MD5, so the designer copy is treated as in step with it.
                    return;
                }
            }
            //判断是否加载文件
            string isAutoLoadSolution = ConfigurationHelper.GetConfig("IsAutoLoadPath");
            // Follows the same steps as the background branch. An IsAutoLoadPath value other than
            // true or false (case-insensitive) makes bool.Parse throw.
            if (!string.IsNullOrWhiteSpace(isAutoLoadSolution) && bool.Parse(isAutoLoadSolution))
            {
                //通过暂存区获取Designer的buffer
                if (SolutionDesignerBuffer == null)
                {
                    byte[] buffer = File.ReadAllBytes(DefaultDesignerPath);
                    MemoryStream memoryStream = new MemoryStream(buffer, 0, buffer.Length, true, true);
                    SolutionDesignerBuffer = memoryStream;
                }
                ////获取md5标记
                _dmd5 = Base64Helper.GetMd5(SolutionDesignerBuffer);
                return;
            }
            else
            {
                try
                {
                    // Only this branch normalises the default file through Init. It leaves the
                    // solution's user data untouched because isUpdateToSolution is false, and any
                    // failure is only logged.
                    Init(isUpdateToSolution: false);
                }
                catch (Exception ex)
                {
                    LogHelper.frontedLog.Info(ex);
                }
            }

            // Reached only through the Init branch, since both other branches return earlier.
            LogHelper.frontedLog.Info("LoadSolutionDesigner运行界面加载设计器方案完成");
            #endregion 加载缓存流程方案
        }

        /// <summary>
        /// 初始化DesignerBuffer、SolutionDesignerBuffer
        /// </summary>
        public void Init(bool isUpdateToSolution = false)
        {
            LogHelper.frontedLog.Info("从配置的设计器默认文件里读取buffer开始");

            //通过暂存区获取Designer的buffer
            byte[] buffer = File.ReadAllBytes(DefaultDesignerPath);
            MemoryStream memoryStream = new MemoryStream(buffer, 0, buffer.Length, true, true);

            XmlDocument document = new XmlDocument();              //创建一个XmlDocument
            MemoryStream designXml = new MemoryStream();
            using (XmlReader reader = XmlReader.Create(memoryStream))
            {
                document.Load(reader);
                // XmlDocument drops whitespace-only text between elements by default, so
                // indentation changes in the file do not change the stream's bytes or its MD5.
                var xml_str = document.OuterXml.ToString();
                var xml_b = Encoding.UTF8.GetBytes(xml_str);
                designXml = new MemoryStream(xml_b, 0, xml_b.Length, true, true);
            }
            // Replaces the solution copy, discards the temporary copy and sets _smd5 and _dmd5 to
            // the same MD5.
            InitXMLAndMd5(designXml, isUpdateToSolution);
            LogHelper.frontedLog.Info("初始化SolutionDesignerBuffer、解决方案md5(_smd5)、设计器保存文件md5值(_dmd5)");
        }

        /// <summary>
        /// 静态初始化
        /// </summary>
        /// <returns></returns>
        public static DocumentManager Creat()
        {
            // Returns a new, separate manager that reruns LoadSolutionDesigner; it is not the
            // object returned by Instance.
            return new DocumentManager();
        }

        private static readonly object syncObj = new object();

        /// <summary>
        /// 单类
        /// </summary>
        /// <returns></returns>
        public static DocumentManager Instance()
        {
            // The outer check avoids taking the lock once the instance exists. The inner check
            // stops two threads that both saw null from each creating one.
            if (_instance == null)
            {
                lock (syncObj)
                {
                    if (_instance == null)
                    {
                        _instance = new DocumentManager();
                    }
                }
            }
            return _instance;
        }

        #region -- 判断需要保存 --

        /// <summary>
        /// 是否需更改保存
        /// </summary>
        /// <returns></returns>
        public bool NeedSave()
        {
            // Without a temporary copy, nothing counts as changed. Otherwise, any MD5 difference
            // from the solution copy means there are unsaved edits.
            if (string.IsNullOrEmpty(_tmd5))
            {
                return false;
            }
            return _tmd5 != _smd5;
        }

        /// <summary>
        /// 是否需更改保存到设计器原文件
        /// </summary>
        /// <returns></returns>
        public bool NeedSaveForDesigner()
        {
            if (string.IsNullOrEmpty(_tmd5))
            {
                return false;
            }
            // Works like NeedSave but compares against _dmd5, which DesignerBuffer,
            // LoadSolutionDesigner, Init and the first load from user data set.
            return _tmd5 != _dmd5;
        }

        /// <summary>
        /// 缓存区XML
        /// </summary>
        public MemoryStream SolutionDesignerBuffer
        {
            get
            {
                #region 第一次加载设计器缓存流程方案，设计器默认加载最后点击的那个方案

                // The flag is set before the try, so a failed or empty load from user data is not
                // attempted again.
                if (!isSolutionDesignerBuffer_Loaded)
                {
                    isSolutionDesignerBuffer_Loaded = true;
                    try
                    {
                        // A cast failure here is caught and logged like any other load error.
                        var buf = ((VmModule)VmSolution.Instance).UserData[DESIGNERBUFFER_KEY];
                        if (buf != null)
                        {
                            // The last byte of the stored array is left out of what is parsed.
                            MemoryStream memoryStream = new MemoryStream(buf, 0, buf.Length - 1, true, true);
                            XmlDocument document = new XmlDocument();              //创建一个XmlDocument
                            MemoryStream designXml = new MemoryStream();
                            using (XmlReader reader = XmlReader.Create(memoryStream))
                            {
                                document.Load(reader);
                                var xml_str = document.OuterXml.ToString();
                                var xml_b = Encoding.UTF8.GetBytes(xml_str);
                                designXml = new MemoryStream(xml_b, 0, xml_b.Length, true, true);
                            }
                            _solutionxml = designXml;
                            _smd5 = Base64Helper.GetMd5(_solutionxml);
                            // Loading from user data makes the designer MD5 equal the solution
                            // MD5, so both comparisons start from the same baseline.
                            _dmd5 = _smd5;
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHelper.frontedLog.Info(ex);
                    }
                }

                #endregion 第一次加载设计器缓存流程方案，设计器默认加载最后点击的那个方案

                // Rewinds on every read so each caller starts at the beginning. All callers share
                // this one stream and its position.
                _solutionxml?.Seek(0, SeekOrigin.Begin);
                return _solutionxml;
            }
            set
            {
                // The previous stream is disposed, so any caller still holding it can no longer
                // read it.
                _solutionxml?.Dispose();
                _solutionxml = value;
                _smd5 = Base64Helper.GetMd5(value);

                #region 缓存设计器方案到当前方案

                // A failure writing to user data is only logged; _solutionxml and _smd5 are
                // already updated by then.
                try
                {
                    ((VmModule)VmSolution.Instance).UserData[DESIGNERBUFFER_KEY] = StringUtil.UTF8GetBytesPadZero(value.ToArray());
                }
                catch (Exception ex)
                {
                    LogHelper.frontedLog.Info(ex);
                }

                #endregion 缓存设计器方案到当前方案
            }
        }

        #endregion -- 判断需要保存 --

        #region -- private functions --

        /// <summary>
        /// 初始化XML
        /// </summary>
        /// <param name="ms"></param>
        ///  <param name="isUpdateToSolution">是否更新为当前解决方案（设计器缓存方案）</param>
        void InitXMLAndMd5(MemoryStream ms, bool isUpdateToSolution = false)
        {
            // Setting null goes through the setter, which disposes the old temporary stream.
            TempDesignerBuffer = null;
            _solutionxml?.Dispose();
            _solutionxml = ms;
            _smd5 = Base64Helper.GetMd5(ms);
            _dmd5 = _smd5;
            // LoadSolutionDesigner passes false. Passing true also stores the new copy in the
            // solution's user data.
            if (isUpdateToSolution)
            {
                #region 缓存设计器方案到当前方案

                try
                {
                    ((VmModule)VmSolution.Instance).UserData[DESIGNERBUFFER_KEY] = StringUtil.UTF8GetBytesPadZero(ms.ToArray());
                }
                catch (Exception ex)
                {
                    LogHelper.frontedLog.Info(ex);
                }

                #endregion 缓存设计器方案到当前方案
            }
        }

        #endregion -- private functions --

        /// <summary>
        /// 临时XML
        /// </summary>
        public MemoryStream TempDesignerBuffer
        {
            get
            {
                // Rewinds before returning, like the other buffer getters.
                _tempxml?.Seek(0, SeekOrigin.Begin);
                return _tempxml;
            }
            set
            {
                _tempxml?.Dispose();
                _tempxml = value;
                // Every assignment recomputes _tmd5, which both NeedSave and NeedSaveForDesigner
                // compare.
                _tmd5 = Base64Helper.GetMd5(value);
            }
        }

        /// <summary>
        /// Setting this replaces the designer copy and its MD5, which is the baseline for
        /// NeedSaveForDesigner.
        /// </summary>
        internal MemoryStream DesignerBuffer
        {
            get
            {
                _designxml?.Seek(0, SeekOrigin.Begin);
                return _designxml;
            }
            set
            {
                _designxml?.Dispose();
                _designxml = value;
                _dmd5 = Base64Helper.GetMd5(value);
            }
        }
        /// <summary>
        /// Computed once when the type is initialised, before any instance is built.
        /// </summary>
        private static string DefaultDesignerPath = CurrentPathHelper.Instance.GetCurrentPath() + @"myLibs\FrontendUI.WPF\Config\DefaultDesign.xaml";
        /// <summary>
        /// 由于解决方案字典缓存取出设计器Buffer（是否已经加载）
        /// </summary>
        public bool isSolutionDesignerBuffer_Loaded;
    }
}
