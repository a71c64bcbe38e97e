/*
 * Parameter item holding a string that is written to the module when ValueChangedCommand fires,
 * not on every edit. CurValueA and Value share one field and notify only on change; DefaultValueA
 * is stored without notification.
 */
using Dorderix.Xml;
using Mvvm.Commands;
using System.Windows.Input;
using VM.Utility;
using VM.Controls;
using Apps.Interface;
using System.Windows;

namespace Apps.XmlParser.ParamTab
{
  public class PasswordString : NameValueItem
  {
      public string CurValue;
      public string CurValueA
      {
          get
          {
              return this.CurValue;
          }
          set
          {
              if (this.CurValue != value)
              {
                  this.CurValue = value;
                  this.OnPropertyChanged("CurValueA");
              }
          }
      }

      public override string Value
      {
          get
          {
              return this.CurValueA;
          }

          set
          {
              this.CurValueA = value;
          }
      }

      public string DefaultValue;
      public string DefaultValueA
      {
          get
          {
              return this.DefaultValue;
          }
          set
          {
              this.DefaultValue = value;
          }
      }


      private DelegateCommand _ValueChangedCommand = null;
      public ICommand ValueChangedCommand
      {
          get
          {
              if (this._ValueChangedCommand == null)
                  this._ValueChangedCommand = new DelegateCommand(ValueChangedCmdExecute);
              return this._ValueChangedCommand;
          }
      }

      private void ValueChangedCmdExecute()
      {
          if (IsUnConnect())
              return;
          // Writes only when Value differs from OldValue. OldValue is updated whatever
          // SetParamUnit returns, so a failed write is not retried until the value changes again;
          // while IsUnConnect is true, OldValue is kept.
          if (this.OldValue != this.Value)
          {
              SetParamUnit();
              this.OldValue = this.Value;
          }
      }
  }
}
