/*
 * Turns a GDI+ bitmap into a WPF cursor. The bitmap's icon handle sits in a SafeHandle subclass
 * that CursorInteropHelper wraps, and the icon is destroyed through user32 when that handle is
 * released.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace LanvoTo.ImageView
{
    internal class BitmapCursor : SafeHandle
    {
        [DllImport("user32")]
        private static extern bool DestroyIcon(IntPtr hIcon);

        public override bool IsInvalid
        {
            get
            {
                // Only -1, the value given to the base constructor, counts as invalid. A zero
                // handle is treated as valid.
                return this.handle == new IntPtr(-1);
            }
        }

        public static System.Windows.Input.Cursor CreateBmpCursor(Bitmap cursorBitmap)
        {
            return CursorInteropHelper.Create(new BitmapCursor(cursorBitmap));
        }

        protected BitmapCursor(Bitmap cursorBitmap)
            : base(new IntPtr(-1), true)
        {
            this.handle = cursorBitmap.GetHicon();
        }

        protected override bool ReleaseHandle()
        {
            var destroyed = DestroyIcon(this.handle);
            // Resetting to -1 makes IsInvalid true, so the handle is not released a second time.
            this.handle = new IntPtr(-1);
            return destroyed;
        }
    }
}
