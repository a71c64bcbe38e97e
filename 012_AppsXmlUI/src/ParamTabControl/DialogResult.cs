/*
 * Dialog outcomes. Because the enum has the Flags attribute, Ok and Cancel use separate bits.
 */
using System;

namespace Apps.XmlUI.ParamTabControl
{
	[Flags]
	public enum DialogResult
	{
		Ok	= 1,
		Cancel = 2
	}
}
