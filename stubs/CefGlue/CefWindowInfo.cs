// Stand-in for the Chromium Embedded Framework binding (CefGlue); CEF is a renderer: nothing is drawn.
namespace Xilium.CefGlue {
    using System;
    using Xilium.CefGlue.Platform.Windows;

    public sealed class CefWindowInfo {
        internal CefWindowInfo() {
        }

        public IntPtr ParentHandle { get; set; }

        public WindowStyle Style { get; set; }
    }

    public sealed class CefPopupFeatures {
        internal CefPopupFeatures() {
        }

        public int? Width { get; internal set; }

        public int? Height { get; internal set; }
    }
}

namespace Xilium.CefGlue.Platform.Windows {
    using System;

    [Flags]
    public enum WindowStyle : uint {
        WS_MAXIMIZEBOX = 0x00010000,
        WS_MINIMIZEBOX = 0x00020000
    }
}
