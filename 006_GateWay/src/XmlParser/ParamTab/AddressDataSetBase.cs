/*
 * Holds a list of address entries for one parameter item and keeps them in step with an
 * AddressGridControl. The HeadAddress and RegisterNum setters check the new value, store it and
 * pass the change to the grid. ShowCommand switches the grid between folded and unfolded, and
 * ShowType holds the localized text for the current state. The storage and rebuild methods here
 * are empty virtual stubs or return fixed defaults, so the real behaviour comes from subclasses.
 * The addressGrid field must be set before fold or unfold runs, because those calls do not check
 * it for null.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Apps.Localization;
using Mvvm.Commands;
using GateWay.XmlUI.ParamTab;
namespace GateWay.XmlParser.ParamTab
{
    public abstract class AddressDataSetBase : NameValueItem
    {
        public enum GridErrorType : int
        {
            GridConflict = 1,
            GridOverFlow = 2,
        }

        /// <summary>
        /// Can be null. The HeadAddress and RegisterNum setters skip the grid when it is null, but
        /// FoldAction and UnfoldAction call it directly.
        /// </summary>
        public AddressGridControl addressGrid = null;

        public List<AddressInfo> addressList = null;

        public bool IsRemoveAddress = false;

        public bool IsUpdateAddressData = false;

        /// <summary>
        /// Three ARGB hex colour strings, shared by every instance.
        /// </summary>
        public static string[] gridColorArray = { "#FFFFBC02", "#FF48B500", "#FF84D333" };

        public virtual double BaseHeight { get => 310; }

        /// <summary>
        /// The getter never returns null. If null is assigned, the next read replaces it with a new
        /// empty list.
        /// </summary>
        public virtual System.Collections.Generic.List<AddressInfo> AddressList { get { if (addressList == null) { addressList = new List<AddressInfo>(); } return addressList; }set { addressList = value; } }

        public double AddressHeight = 310;
        public virtual double AddressHeightA { get => AddressHeight; set { AddressHeight = value; OnPropertyChanged("AddressHeightA"); } }

        public double AddressWidth = 642;
        public virtual double AddressWidthA { get => AddressWidth; set { AddressWidth = value; OnPropertyChanged("AddressWidthA"); } }

        protected int headAddress = 0;
        /// <summary>
        /// Raises no PropertyChanged, so bound views are not told of the change.
        /// </summary>
        public virtual int HeadAddress
        {
            get => headAddress;
            // Ignores a value that is unchanged or negative. headAddress is stored before
            // ResetAddressInfo runs, so overrides read the new head. The grid is cleared first and
            // told of the new head last. The rebuild is skipped when the list is empty.
            set
            {
                if (value == headAddress)
                    return;
                if (value < 0)
                    return;
                int diff = headAddress - value > 0 ? headAddress - value : value - headAddress;
                headAddress = value;
                addressGrid?.ClearAll();
                if (AddressList.Count > 0)
                {
                    ResetAddressInfo();
                }
                addressGrid?.HeadAddressChanged(value);
            }
        }

        protected int registerNum = 50;

        /// <summary>
        /// Ignores values of zero or less and raises no PropertyChanged. The grid is told before
        /// the field is updated, so it can still read the old count: going from 50 to 80 calls
        /// RegisterNumChanged(true, 80) while registerNum is still 50.
        /// </summary>
        public virtual int RegisterNum
        {
            get => registerNum;
            set
            {
                if (value == registerNum)
                    return;
                if (value <= 0)
                    return;

                if (value > registerNum)
                { 
                    addressGrid?.RegisterNumChanged(true, value);
                }
                else
                {
                    addressGrid?.RegisterNumChanged(false, value); 
                }
                registerNum = value;
            }
        }

        public virtual object AddressDevice
        {
            get
            {
                // Needs the tree's top node to be an AlgorithmTabRoot. Otherwise the as-cast gives
                // null and reading Owner throws.
                return (this.GetTopBaseNode() as AlgorithmTabRoot).Owner;
            }
        }

        /// <summary>
        /// Starts as the hide text, which is the state UnfoldAction sets, so the grid begins
        /// unfolded.
        /// </summary>
        protected string showType = AppLocalizationService.GetLang(hideLang);

        public virtual string ShowType
        {
            get => showType;
            set
            {
                if (value == showType)
                    return;
                showType = value;
                OnPropertyChanged("ShowType");
            }
        }

        protected int curAddressNum = 0;
        /// <summary>
        /// Negative values are stored as 0, so -3 becomes 0. The change is raised on every set,
        /// even when the value is the same.
        /// </summary>
        public virtual int CurAddressNum { get => curAddressNum; set { curAddressNum = (value < 0) ? 0 : value; OnPropertyChanged("CurAddressNum"); } }

        public bool canHide = true;
        /// <summary>
        /// A new value is taken only while ShowType holds the hide text, that is, while the grid is
        /// unfolded. Otherwise it is silently dropped.
        /// </summary>
        public bool CanHide
        {
            get => canHide;
            set
            {
                if (ShowType == AppLocalizationService.GetLang(AddressDataSetBase.hideLang))
                {
                    canHide = value;
                    OnPropertyChanged("CanHide");
                }
            }
        }

        /// <summary>
        /// Both are resource keys passed to GetLang. ShowType is compared against the translated
        /// text, not against the key.
        /// </summary>
        public const string showLang = "Lang_GridShow";
        public const string hideLang = "Lang_GridHide";

        public virtual void ResetAddressInfo() { }
        public virtual void DivideAddressInfo(AddressInfo info) { }

        #region 命令

        private DelegateCommand<Object> showCommand = null;

        public ICommand ShowCommand
        {
            get
            {
                if (showCommand == null)
                    showCommand = new DelegateCommand<Object>(ShowCmdExecute);
                return showCommand;
            }
        }

        /// <summary>
        /// Does nothing unless the command parameter is an AddressGridControl. After that it acts
        /// on the addressGrid field, not on the sender. The hide text means the grid is unfolded,
        /// so the command folds it, and the other way round.
        /// </summary>
        public virtual void ShowCmdExecute(object sender)
        {
            var grid = sender as AddressGridControl;
            if (grid != null)
            {
                if (ShowType == AppLocalizationService.GetLang(AddressDataSetBase.hideLang))
                {
                    FoldAction();
                }
                else
                {
                    UnfoldAction();
                }
            }
        }

        public virtual void UnfoldAction()
        {
            addressGrid.UnfoldAction();
            ShowType = AppLocalizationService.GetLang(AddressDataSetBase.hideLang);
        }

        public virtual void FoldAction()
        {
            // ShowType switches to the show text only when the grid reports that the fold
            // succeeded.
            if (addressGrid.FoldAction())
            {

                ShowType = AppLocalizationService.GetLang(AddressDataSetBase.showLang);
            }
        }

        #endregion

        public virtual void DeleteInfoBatch(List<int> deleteIdList) { }
          
        public virtual void ClearAll() { }
       
        public virtual void HeadAddressChanged(int value) { }
        public virtual void RegisterNumChanged(int value) { }

        public virtual int CheckGridVisible(AddressInfo newInfo) { return 0; }

        public virtual int AddAddressInfo(AddressInfo info) { return 0; }

        public virtual void DeleteAddress(AddressInfo Info) { }

        public virtual void ModifyAddressInfo(AddressInfo oldInfo, AddressInfo newInfo) { }

        public virtual void UpdataRecvMsg(int addressId, string msg) { }

        public virtual void UpdateAddressType(int addressId, int type) { }

        public virtual bool CheckHeadChangedID(int num, bool isAdd, ref List<int> outId) { return true; }

    }
}
