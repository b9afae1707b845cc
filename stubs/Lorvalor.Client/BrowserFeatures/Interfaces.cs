// Stand-in for the kiosk client framework's browser feature contracts.
using System;
using Lorvalor.Client.Cef;
using Xilium.CefGlue.WindowsForms;

namespace Lorvalor.Client.BrowserFeatures.Interfaces
{
    public interface IFeature
    {
    }

    public interface ILoadEndFeature : IFeature
    {
        void LoadEnd(LoadEndEventArgs e);
    }

    public interface ILoadErrorFeature : IFeature
    {
        /// <returns>true when the feature handled the error.</returns>
        bool LoadError(LoadErrorEventArgs e, Action<string, Uri> show, CefErrorHandler.ErrorPageKind kind);
    }
}
