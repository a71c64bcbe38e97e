/*
 * Lays out register addresses on a grid of rows, each AddressRowControl.MaxGridNum cells wide and
 * counted from HeadAddress, keeps them in AddressList, and mirrors changes into addressGrid. An
 * address that runs past a row end is stored as several AddressInfo pieces that share one
 * AddressId. The first piece has AddressCurrentRow 0 and the later pieces count upward from it.
 * ResetAddressInfo merges the pieces back together and DivideAddressInfo splits them again when
 * the layout moves. UpdataRecvMsg sets IsUpdateAddressData while it runs, and ClearAll sets
 * IsRemoveAddress to stop new updates and waits for that flag before it clears. After each edit,
 * UpdataCanHide recomputes CanHide from the grid rows.
 */
using GateWay.XmlUI.ParamTab;
using VeldeDor.Controls;
using GateWayCommonLib;
using Apps.Log;
using System;
using System.Collections.Generic;
using System.Linq;
using GateWayServer;
using Apps.Localization;

namespace GateWay.XmlParser.ParamTab
{
    public class AddressDataSet : AddressDataSetBase
    {
        /// <summary>
        /// Recomputes the layout of every address from its RegisterAddress and the current
        /// HeadAddress. For example, with a row width of 16, HeadAddress 100, RegisterAddress 130
        /// and AddressNum 20, the offset is 30, which gives AddressIndex 14, AddressRow 1 and
        /// AddressRowSpan 3.
        /// </summary>
        public override void ResetAddressInfo()
        {
            List<AddressInfo> temList = new List<AddressInfo>();

            // First pieces carry the layout that gets rebuilt. The continuation pieces are only
            // read here so their lengths and messages can be folded back into their first piece.
            List<AddressInfo> mainTemList = AddressList.FindAll(p => p.AddressCurrentRow == 0);
            List<AddressInfo> subTemList = AddressList.FindAll(p => p.AddressCurrentRow != 0);

            foreach (AddressInfo item in mainTemList)
            {
                // A span of 1 means the address was never split, so only its position needs
                // recomputing.
                if (item.AddressRowSpan == 1)
                {
                    item.AddressIndex = (item.RegisterAddress - HeadAddress) % AddressRowControl.MaxGridNum;
                    item.AddressRow = (item.RegisterAddress - HeadAddress) / AddressRowControl.MaxGridNum;
                    // Ceiling division of the covered cells by the row width: (14 + 20 + 15) / 16
                    // = 3 rows.
                    item.AddressRowSpan = (item.AddressIndex + item.AddressNum + (AddressRowControl.MaxGridNum - 1)) / AddressRowControl.MaxGridNum;
                    temList.Add(item);
                }
                else
                {
                    // Continuation pieces are merged into their first piece. A continuation that
                    // matches no split first piece is never re-added, because AddressList is
                    // rebuilt only from temList.
                    List<AddressInfo> subList = subTemList.FindAll(p => p.AddressId == item.AddressId);
                    for (int i = 0; i < subList.Count; i++)
                    {
                        item.AddressNum += subList[i].AddressNum;
                        item.AddressRecMsg = item.AddressRecMsg.Concat(subList[i].AddressRecMsg).ToList();
                        subTemList.Remove(subList[i]);
                    }

                    item.AddressIndex = (item.RegisterAddress - HeadAddress) % AddressRowControl.MaxGridNum;
                    item.AddressRow = (item.RegisterAddress - HeadAddress) / AddressRowControl.MaxGridNum;
                    item.AddressRowSpan = (item.AddressIndex + item.AddressNum + (AddressRowControl.MaxGridNum - 1)) / AddressRowControl.MaxGridNum;
                    temList.Add(item);
                }
            }

            // The list is cleared before re-adding, so each address ends up either as one entry or
            // as the pieces that DivideAddressInfo produces.
            AddressList.Clear();
            foreach (var element in temList)
            {
                if (element.AddressRowSpan > 1)
                    DivideAddressInfo(element);
                else AddressList.Add(element);
            }
        }

        /// <summary>
        /// Cuts info at the end of its row and adds it to AddressList, then recurses on the
        /// remainder. With a row width of 16, index 14 and length 20: info keeps 2 cells, the next
        /// piece gets 18 cells at row + 1 and RegisterAddress + 2, and that piece is cut again into
        /// 16 and 2.
        /// </summary>
        public override void DivideAddressInfo(AddressInfo info)
        {
            // The number of cells that spill past the end of the current row.
            int addnum = info.AddressIndex + info.AddressNum - AddressRowControl.MaxGridNum;
            AddressInfo subInfo = new AddressInfo
            {
                AddressNum = addnum,
                AddressIndex = 0,
                AddressName = "",
                AddressToolTips = info.AddressToolTips,
                AddressRow = info.AddressRow + 1,
                AddressId = info.AddressId,
                AddressCurrentRow = info.AddressCurrentRow + 1,
                AddressRowSpan = info.AddressRowSpan,
                AddressType = info.AddressType,
                RegisterAddress = info.RegisterAddress + AddressRowControl.MaxGridNum - info.AddressIndex,
            };
            // The message slice is copied only when info holds enough entries. Otherwise the new
            // piece keeps an empty list.
            if (info.AddressRecMsg.Count >= (AddressRowControl.MaxGridNum - info.AddressIndex + addnum))
            {
                subInfo.AddressRecMsg = info.AddressRecMsg.GetRange((AddressRowControl.MaxGridNum - info.AddressIndex), addnum);
            }
            info.AddressNum = AddressRowControl.MaxGridNum - info.AddressIndex;
            AddressList.Add(info);
            // Recursion stops at the piece whose AddressCurrentRow is the last row of the span, so
            // AddressRowSpan must agree with AddressNum and AddressIndex.
            if (subInfo.AddressRowSpan != subInfo.AddressCurrentRow + 1)
            {
                DivideAddressInfo(subInfo);
            }
            else
            {
                AddressList.Add(subInfo);
            }
        }

        public override void DeleteInfoBatch(List<int> deleteIdList)
        {
            // Matches are collected first and removed afterwards, because a List cannot be changed
            // while a foreach is walking it.
            List<AddressInfo> deleteList = new List<AddressInfo>();
            for (int i = 0; i < deleteIdList.Count; i++)
            {
                foreach (AddressInfo item in AddressList)
                {
                    if (item.AddressId == deleteIdList[i])
                        deleteList.Add(item);
                }
            }
            foreach (AddressInfo item in deleteList)
            {
                addressGrid.DeleteAddress(item);
                AddressList.Remove(item);
                // Only first pieces decrement the counter, so CurAddressNum drops once per deleted
                // address, not once per row piece.
                if (item.AddressCurrentRow == 0)
                    CurAddressNum--;
            }
        }

        public override void ClearAll()
        {
            // Makes UpdataRecvMsg return at once while the clear is pending.
            IsRemoveAddress = true;
            // The first delegate spins until no receive update is in progress. The second delegate
            // does the clearing.
            TaskAsyncHelper.RunAsync(() =>
            {
                //如果处于数据刷新线程中
                while (IsUpdateAddressData)
                { 
                }
            }, () =>
            {
                try
                {
                    this.addressGrid.ClearAll();
                    CurAddressNum = 0;
                    AddressList?.Clear();
                    CanHide = true;
                    UnfoldAction();
                }
                catch (Exception e)
                {
                    LogHelper.objLog.Error("ClearAll is error:" + e.ToString());
                }
                finally
                {
                    // The finally block resets the flag even when clearing throws, so later
                    // receive updates are not blocked for good.
                    IsRemoveAddress = false;
                }
            }
           );
        }

        public override void HeadAddressChanged(int value)
        {
            // Without a grid the call is ignored and HeadAddress is left unchanged.
            if (addressGrid != null)
            {
                // When ShowType holds the text for showLang, the view is unfolded and the label is
                // switched to the hideLang text before the new value is stored.
                if (ShowType == AppLocalizationService.GetLang(showLang))
                {
                    UnfoldAction();
                    ShowType = AppLocalizationService.GetLang(hideLang);
                }
                HeadAddress = value;
            }
        }

        public override void RegisterNumChanged(int value)
        {
            if (addressGrid != null)
            {
                // Same unfold step as in HeadAddressChanged. RegisterNumChanged also recomputes
                // CanHide, because the number of rows may change.
                if (ShowType == AppLocalizationService.GetLang(showLang))
                {
                    UnfoldAction();
                    ShowType = AppLocalizationService.GetLang(hideLang);
                }
                RegisterNum = value;
                UpdataCanHide();
            }
        }

        /// <summary>
        /// Reports GridOverFlow for a null info or for a row past the last grid row. Otherwise the
        /// target row's CheckStatus decides.
        /// </summary>
        public override int CheckGridVisible(AddressInfo newInfo)
        {
            if(newInfo != null)
            {
                if (newInfo.AddressRow > addressGrid.GridItems.Count - 1)
                    return (int)GridErrorType.GridOverFlow;
                else
                    return addressGrid.GridItems[newInfo.AddressRow].CheckStatus(newInfo);
            }
            return (int)GridErrorType.GridOverFlow;
        }
        public override int AddAddressInfo(AddressInfo info)
        {
            // A multi-row address added while folded needs an unfold and fold so the new rows take
            // effect.
            bool needUpdata = false;
            if (ShowType == AppLocalizationService.GetLang(showLang) && info.AddressRowSpan > 1)
                needUpdata = true;
            canHide = false;
            // GridItems is indexed without a range check, so info.AddressRow must exist
            // (CheckGridVisible tests this). This method does not add info to AddressList.
            int check = addressGrid.GridItems[info.AddressRow].SetAddressInfo(info);
            // A result of 0 means the row accepted the address. Only then does the count go up and
            // the view refresh.
            if(check == 0)
            {
                CurAddressNum++;
                if (needUpdata)
                {
                    UnfoldAction();
                    FoldAction();
                }
                UpdataCanHide();
                return check;
            }
            else
            {
                UpdataCanHide();
                return check;
            }
        }

        public override void DeleteAddress(AddressInfo Info)
        {
            addressGrid.DeleteAddress(Info);
            // Removes every piece that carries this id, not only the one passed in.
            DeleteID(Info.AddressId);
            CurAddressNum--;
            UpdataCanHide();
        }

        public override void ModifyAddressInfo(AddressInfo oldInfo, AddressInfo newInfo)
        {
            // The old pieces are dropped by id and newInfo is added as a single entry, without
            // being split.
            DeleteID(oldInfo.AddressId);
            AddressList.Add(newInfo);
            this.addressGrid.DeleteAddress(oldInfo);
            // The return value of SetAddressInfo is not checked here.
            this.addressGrid.GridItems[newInfo.AddressRow].SetAddressInfo(newInfo);
            //比较是否需要更新
            if (ShowType == AppLocalizationService.GetLang(showLang) && (newInfo.AddressRowSpan != oldInfo.AddressRowSpan || newInfo.AddressRow != oldInfo.AddressRow))
            {
                UnfoldAction();
                FoldAction();
            }
            UpdataCanHide();
        }

        //更新地址映射区域
        public override void UpdataRecvMsg(int addressId, string msg)
        {
            // Skips updates while ClearAll is waiting to clear.
            if (IsRemoveAddress)
                return;
            IsUpdateAddressData = true;
            try
            {
                // The messages are stored on the first piece only, but they are sized across every
                // piece of the address.
                AddressInfo info = AddressList.Find(p => p.AddressId == addressId && p.AddressCurrentRow == 0);
                // An early return still passes through the finally block, which clears
                // IsUpdateAddressData.
                if (msg == null || info == null)
                    return;
                bool needmask = true;
                info.AddressRecMsg.Clear();
                int len = 0;
                // len is the total cell count of all pieces that share the id.
                foreach (AddressInfo p in AddressList)
                {
                    if (p.AddressId == addressId) len += p.AddressNum;
                }
                // The text is cut into len chunks of msg.Length / len characters, and the last
                // chunk takes the remainder. For example, 10 characters over 3 cells give chunks
                // of 3, 3 and 4. Shorter text leaves the list empty and the grid is told to mask
                // the address.
                if (msg.Length >= len)
                {
                    int wordnum = msg.Length / len;
                    for (int i = 0; i < len; i++)
                    {
                        if (i != len - 1)
                        {
                            info.AddressRecMsg.Add(msg.Substring(i * wordnum, wordnum));
                        }
                        else
                        {
                            info.AddressRecMsg.Add(msg.Substring(i * wordnum, msg.Length - i * wordnum));
                        }
                    }
                    needmask = false;
                }
                addressGrid?.UpdataRecvMsg(info, needmask);
            }
            catch (Exception e)
            {
                LogHelper.objLog.Error("UpdataRecvMsg is error:" + e.ToString());
            }
            finally
            {
                IsUpdateAddressData = false;
            }

        }

        //更新地址类型
        public override void UpdateAddressType(int addressId, int type)
        {
            AddressInfo info = AddressList.Find(p => p.AddressId == addressId && p.AddressCurrentRow == 0);
            // A negative type or a missing first piece leaves every piece unchanged.
            if (type < 0 || info == null)
                return;
            // The type is copied to every piece so that all rows of the address agree.
            foreach (AddressInfo p in AddressList)
            {
                if (p.AddressId == addressId)
                {
                    p.AddressType = type;
                }
            }
            addressGrid?.UpdateAddressType(info);
        }
        public void DeleteID(int id)
        {
            // The matches are gathered into a separate list before removal, because removing
            // inside the foreach would throw.
            List<AddressInfo> deleteList = new List<AddressInfo>();
            foreach (AddressInfo p in AddressList)
            {
                if (p.AddressId == id)
                {
                    deleteList.Add(p);
                }
            }
            foreach (AddressInfo p in deleteList)
            {
                AddressList.Remove(p);
            }
        }
        /// <summary>
        /// Adds to outId, without duplicates, the ids of pieces that fall outside a new range, and
        /// returns true if outId has any entry, including entries it held before the call. With
        /// isAdd, a piece's start address (index + row × width + headAddress) is compared with num.
        /// Otherwise its end address is compared with registerNum + num − 1.
        /// </summary>
        public override bool CheckHeadChangedID(int num, bool isAdd, ref List<int> outId)
        {
            if (AddressList == null)
                return false;
            //遍历列表
            for (int i = 0; i < AddressList.Count; i++)
            {
                //得到各个实际的地址
                int addr = isAdd ? AddressList[i].AddressIndex + AddressList[i].AddressRow * AddressRowControl.MaxGridNum + headAddress : AddressList[i].AddressIndex + AddressList[i].AddressRow * AddressRowControl.MaxGridNum + headAddress + AddressList[i].AddressNum - 1;
                // Example with a row width of 16 and headAddress 100: a 2-cell piece at row 1,
                // index 14 ends at 131. With registerNum 30 and num 100, the check value is 129,
                // so the id is collected.
                int addrCheck = isAdd ? num : this.registerNum + num - 1 ;
                if(isAdd)
                {
                    if (addr < addrCheck)
                    {
                        if (!outId.Contains(AddressList[i].AddressId))
                        {
                            outId.Add(AddressList[i].AddressId);
                        }
                    }
                }
                else
                {
                    if (addr > addrCheck)
                    {
                        if (!outId.Contains(AddressList[i].AddressId))
                        {
                            outId.Add(AddressList[i].AddressId);
                        }
                    }
                }
            }
            return outId.Count > 0;
        }

        //地址变化后，需要判断剩余地址，进而判断是否可以添加地址
        public void UpdataCanHide()
        {
            // CanHide is true when at least one grid row has ExistAddress equal to 0.
            CanHide = false;
            foreach (AddressRowControl row in addressGrid.GridItems)
            {
                if (row.ExistAddress == 0)
                {
                    CanHide = true;
                    break;
                }
            }
        }
    }
}
