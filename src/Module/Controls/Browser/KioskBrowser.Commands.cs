namespace Lorvalor.Client.Module.Controls.Browser {
    public partial class KioskBrowser {
        /// <summary>
        /// Closes what lies over the page: an open document goes back to the browser, popups are closed.
        /// </summary>
        public void CloseCommandExecute(object parameter) {
            if (this.WhatIsDisplayed == DisplayedItem.PdfDocument)
                this.GoBackCommandExecute(string.Empty);
            this._cefBrowser?.ClosePopups();
        }

        /// <summary>
        /// This browser has no tabs: the address opens in the current page.
        /// </summary>
        public bool OpenAddressInNewTabCommandCanExecute(object parameter) {
            return this.OpenAddressCommandCanExecute(parameter);
        }

        public void OpenAddressInNewTabCommandExecute(object parameter) {
            this.OpenAddressCommandExecute(parameter);
        }
    }
}
