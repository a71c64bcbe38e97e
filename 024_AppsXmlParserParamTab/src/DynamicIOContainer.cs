/*
 * Shows one module's input or output IO collection as a list of DynamicIO wrappers of type T, and
 * adds or removes IO entries in that module. The constructor chooses inputs or outputs from the
 * name it is given and takes the module from the owner's Owner. ItemsA wraps each existing VmIO on
 * first read and numbers the visible ones. AddIO and AddIOWithoutVerification create a VmIO,
 * either a leaf or a combination depending on the type name, in the module's collection and add a
 * matching wrapper to ItemsA. RemoveIO undoes this. After each change, UpdateCanDelete blocks
 * deleting the last visible item and UpdateItemIndex renumbers the list.
 */
using Apps.Interface;
using Apps.Localization;
using Dorderix.Xml;
using log4net;
using Mvvm.Commands;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using VM.Controls;
using VM.Core;
using VMControls.Interface;

namespace Apps.XmlParser.ParamTab
{
    public class DynamicIOContainer<T> : BaseParamNode, IDynamic, IUpdateGroupItems, IOwner where T : DynamicIO, new()
    {

        private const string DEFAULT_TYPE = "int";
        private const string OUTPUT_NAME = "Output";
        private const string INPUT_NAMA = "Input";
        /// <summary>
        /// Limit on visible items, read through MaxItemCount so subclasses can change it. AddIO
        /// checks it; AddIOWithoutVerification does not.
        /// </summary>
        private const int MAX_ITEM_COUNT = 32;

        /// <summary>
        /// 数据数据源，用来获取输入或者输出
        /// </summary>
        public VmModule DataSource { get; set; }

        /// <summary>
        /// 判断是输入还是输出
        /// </summary>
        public bool IsOutput { get; set; }

        /// <summary>
        /// 串联当前场景的输入输出
        /// </summary>
        public IOwner AlgorithmItems { get; set; }

        public object Owner
        {
            get { return DataSource; }
            // Assignments are ignored; Owner always returns DataSource.
            set { }
        }

        public virtual VmIOCollection TargetVMIOs
        {
            get
            {
                // Returns null when DataSource is null.
                return IsOutput ? DataSource?.Outputs : DataSource?.Inputs;
            }
        }

        public virtual string DefaultName
        {
            get
            {
                // Prefix for generated names. GetUniqueName turns "in" into "in0", "in1" and so
                // on. The setter ignores its value.
                return IsOutput ? "out" : "in";
            }
            set
            {

            }
        }
        public virtual string DefaultTypeName
        {
            get
            {
                return DEFAULT_TYPE;
            }
            set
            {

            }
        }

        public virtual int MaxItemCount
        {
            get
            {
                return MAX_ITEM_COUNT;
            }
        }


        /// <summary>
        /// When true, the first build of ItemsA adds one IO if the module has no visible IO yet.
        /// </summary>
        public virtual bool IsInitAdd
        {
            get
            {
                return false;
            }
        }


        /// <summary>
        /// 强制IO 参数，LabVisontDx嵌套的节点需要使用，其他的地方不能使用
        /// </summary>
        protected bool IsAddForceIO = false;


        /// <summary>
        /// 构造函数
        /// </summary>
        public DynamicIOContainer()
          : base()
        { }

        /// <summary>
        /// 构造函数
        /// <param name="name">名称,确定是输入还是输出</param>
        /// <param name="dataSource">数据数据源</param>
        /// </summary>
        public DynamicIOContainer(string name, IOwner dataSource)
        {
            // Any name other than "Output", including "Input", makes this an input container.
            IsOutput = (name == OUTPUT_NAME);

            AlgorithmItems = dataSource;
            // The owner's Owner must be a VmModule, or this cast throws.
            DataSource = (VmModule)dataSource.Owner;
            SetParentNode(AlgorithmItems);
        }



        private ObservableCollection<object> _ItemsA = null;

        /// <summary>
        /// 子节点集合
        /// </summary>
        public virtual ObservableCollection<object> ItemsA
        {
            get
            {
                // The list is built once and cached. IUpdateGroupItems.SetItemsNull clears it so
                // the next read rebuilds it. While DataSource is null the getter returns null.
                if (_ItemsA == null)
                {
                    if (DataSource != null)
                    {
                        _ItemsA = new ObservableCollection<object>();
                        // 借鉴Base的方式
                        int startIndex = 0;
                        foreach (VmIO io in TargetVMIOs)
                        {
                            T dyIO = Activator.CreateInstance<T>();
                            dyIO.IoDataSource = io;

                            // 无法区分脚本界面和参数界面创建的io
                            if (io.CustomVisibleA)
                            {
                                // Only visible IOs get a number. For visible, hidden, visible the
                                // numbers are "1", none, "2".
                                startIndex++;
                                dyIO.IndexA = startIndex.ToString();
                            }

                            dyIO.SetParentNode(this);

                            _ItemsA.Add(dyIO);
                        }
                        UpdateCanDelete();
                        if (IsInitAdd && startIndex == 0)
                        {
                            // _ItemsA is already assigned at this point, so AddIO's read of ItemsA
                            // does not rebuild the list.
                            AddIO();
                        }
                    }
                }
                return _ItemsA;
            }
            set
            {
                if (_ItemsA != value)
                {
                    _ItemsA = value;
                    OnPropertyChanged("ItemsA");
                }
            }
        }


        public ICommand AddCommand
        {
            get => addIOCommand ?? (addIOCommand = new DelegateCommand(AddIOCommandExecute));
        }

        private DelegateCommand addIOCommand = null;


        private void AddIOCommandExecute()
        {
            AddIO();
        }


        /// <summary>
        /// 通过索引添加 创建一个参数 
        /// </summary> 
        /// <param name="name"> 名称 </param>
        /// <param name="type"> 类型 </param>
        /// <returns> T </returns> 
        public virtual object AddIO(string name = null, string type = null, int index = -1)
        {
            if (DataSource == null) return null;
            // Only visible wrappers count toward the limit. Every item is cast to T.
            if (ItemsA.Where(x => (x as T).CustomVisibleA).Count() >= MaxItemCount)
            {
                DorderixMessageBox.Show($"{AppLocalizationService.GetLang("最多添加")} :{MaxItemCount}", MessageButtons.OK, MessageIcons.Warning);
                return null;
            }

            return AddIOMethod(name, type, index);
        }

        public virtual object AddIOWithoutVerification(string name = null, string type = null, int index = -1)
        {
            if (DataSource == null) return null;
            return AddIOMethod(name, type, index);
        }

        private object AddIOMethod(string name, string type, int index)
        {
            string typeName = type ?? DefaultTypeName;
            VmIO io = null;
            // index is a 1-based display position and becomes 0-based for the module list. index 3
            // inserts at position 2 in both lists, and -1 appends.
            io = AddIoByType(typeName, name, index > -1 ? index - 1 : -1);

            T dynamicIO = new T();
            dynamicIO.IoDataSource = io;
            dynamicIO.CustomVisibleA = true;
            // 设置显示的索引
            if (index > -1)
            {
                dynamicIO.IndexA = index.ToString();
                dynamicIO.SetParentNode(this);
                ItemsA.Insert(index - 1, dynamicIO);
            }
            else
            {
                // An appended wrapper is numbered one past the visible count: with 2 visible items
                // it gets "3".
                dynamicIO.IndexA = (ItemsA.Where(x => (x as T).CustomVisibleA).Count() + 1).ToString();
                dynamicIO.SetParentNode(this);
                // 添加到场景的object里
                ItemsA.Add(dynamicIO);
            }

            UpdateCanDelete();
            dynamicIO.SetParamUnit();


            return dynamicIO;
        }


        /// <summary>
        /// 移除一个参数 
        /// </summary>
        /// <param name="dymaicIO"></param>
        public virtual void RemoveIO(object dymaicIO)
        {
            ((dymaicIO as T).IoDataSource as VmIO).RemoveSelf();
            // The module IO is removed with RemoveSelf first. Then the wrapper is dropped and the
            // delete flags and indices are recomputed.
            ItemsA.Remove(dymaicIO);
            UpdateCanDelete();
            UpdateItemIndex();
            // A failure to unbind the global variable is logged and does not undo the removal.
            try
            {
                ((IVmIO)(dymaicIO as T).IoDataSource).UnBindingGlobalVariable();
            }
            catch (Exception ex)
            {
                Apps.Log.LogHelper.Error("解除全局变量绑定关系失败：" + ex.Message);
            }
            (dymaicIO as T).SetParamUnit();
            dymaicIO = null;
        }


        /// <summary>
        /// 更新参数名称的下标
        /// </summary>
        public void UpdateItemIndex()
        {
            // Renumbers the visible items 1..n in order. An item whose ValueTypeA is "IMAGE" keeps
            // its old index, but the counter still advances past it.
            int i = 0;
            foreach (T dIO in ItemsA.Where(x => (x as T).CustomVisibleA))
            {
                i++;
                string str = i.ToString();
                if (!dIO.IndexA.Equals(str))
                {
                    if (dIO.ValueTypeA.Equals("IMAGE"))
                        continue;
                    dIO.IndexA = str;
                }
            }
        }

        /// <summary>
        /// 更新是否可删除
        /// </summary>
        public void UpdateCanDelete()
        {
            // With zero or one visible item, every item, hidden ones included, gets CanDeleteA
            // false. Otherwise every item gets true.
            var cannotDelete = ItemsA.Where(x => (x as T).CustomVisibleA).Count() <= 1;
            foreach (T dIO in ItemsA)
            {
                dIO.CanDeleteA = !cannotDelete;
            }
        }

        protected VmIO AddIoByType(string typeName, string ioName, int index = -1)
        {
            object leafType = null;
            try
            {
                LeafIOTypeEnum leafEnum;
                // The name is upper-cased before matching LeafIOTypeEnum. A match builds a leaf
                // IO; any other name is treated as a combination type.
                if (Enum.TryParse(typeName.ToUpper(), out leafEnum))
                {
                    leafType = leafEnum;
                }
                else
                {
                    leafType = null;
                }
            }
            catch
            {
                leafType = null;
            }
            if (leafType != null)
            {
                return AddLeafIO(typeName, DataSource, TargetVMIOs, ioName, index);
            }
            else
            {
                object comboType = Enum.Parse(typeof(CombinationIOTypeEnum), typeName.ToUpper());
                if (comboType == null)
                {
                    return null;
                }
                else
                {
                    // The combination is looked up with the original typeName, not the upper-cased
                    // one.
                    return AddCombinationIO(typeName, DataSource, TargetVMIOs, ioName, index);
                }
            }
        }

        private VmIO AddLeafIO(string typeName, object parent, IList parentList, string ioName = null, int index = -1)
        {
            var newIO = new DynamicVmIO()
            {
                Root = DataSource,
                Parent = parent,
                Name = ioName == null ? GetUniqueName(DefaultName) : ioName,
                TypeName = typeName
            };
            // When IsAddForceIO is set, new leaf IOs are marked as forced.
            if (IsAddForceIO)
            {
                newIO.SetIsForce(true);
            }
            if (index > -1)
            {
                parentList.Insert(index, newIO);
            }
            else
            {
                parentList.Add(newIO);
            }
            return newIO;
        }

        private VmIO AddCombinationIO(string typeName, object parent, IList parentList, string ioName = null, int index = -1)
        {
            CombinRoot root = CombinRoot.GetInstance();
            // Takes the first Combination whose Style equals typeName exactly. If none matches,
            // null is passed on and the result is null.
            var combination = root.Items.OfType<Combination>().FirstOrDefault(p => p.Style == typeName);
            return AddIOFromCombination(combination, parent, parentList, ioName, index);
        }

        /// <summary>
        /// Works recursively. A Combination becomes a DynamicVmIO placed in parentList, and each of
        /// its Filters is added under it. A Filter becomes an appended leaf IO. Only the
        /// Combination case returns the new IO; every other case returns null.
        /// </summary>
        private VmIO AddIOFromCombination(object obj, object parent, IList parentList, string ioName = null, int index = -1)
        {
            if (obj is Combination)
            {
                var comb = obj as Combination;
                var newIO = new DynamicVmIO()
                {
                    Root = DataSource,
                    Parent = parent,
                    Name = ioName == null ? GetUniqueName((obj as Combination).Name) : ioName,
                    TypeName = comb.Style
                };
                if (index > -1)
                {
                    parentList.Insert(index, newIO);
                }
                else
                {
                    parentList.Add(newIO);
                }
                foreach (var child in comb.Filters)
                {
                    // Children are always appended to the new node's Childs, with generated names.
                    AddIOFromCombination(child, newIO, newIO.Childs, null, -1);
                }
                return newIO;
            }
            else if (obj is Filter)
            {
                AddLeafIO((obj as Filter).ValueTypeA, parent, parentList, GetUniqueName((obj as Filter).Name));
            }
            return null;
        }

        private string GetUniqueName(string startName)
        {
            // Names are gathered from both the module's inputs and outputs, and are compared in
            // the form "%name%". The query is re-evaluated on each loop pass.
            var allVmIOName = DataSource.Inputs.GetAllIO().Concat(DataSource.Outputs.GetAllIO()).Select(p => p.Name);
            var checkName = startName;
            var count = 0;
            while (true)
            {
                // Counting starts at 0. If "%in0%" and "%in1%" exist, the result is "in2".
                checkName = startName + count; //检查属性
                if (!allVmIOName.Contains("%" + checkName + "%"))
                {
                    break;
                }
                count = count + 1;
            }
            return checkName;
        }

        public string CurrentParamName
        {
            get
            {
                return "";
            }
        }


        /// <summary>
        /// Clears the cache so the next ItemsA read rebuilds the wrappers from the module.
        /// </summary>
        void IUpdateGroupItems.SetItemsNull()
        {
            _ItemsA = null;
        }
    }
}
