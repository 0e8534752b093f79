// Stands in for Acr.UserDialogs' IUserDialogs: alerts, confirmations and busy indicators.
using System;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    /// <summary>
    /// This stub declares only part of the library's interface, with no Prompt, ActionSheet or
    /// Toast.
    /// </summary>
    public interface IUserDialogs
    {
        /// <summary>
        /// Alert returns nothing in this stub, whereas the library's Alert returns an IDisposable
        /// that dismisses the alert.
        /// </summary>
        void Alert(string message, string title = null, string okText = null);

        Task AlertAsync(string message, string title = null, string okText = null);

        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null);

        IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null);

        void ShowLoading(string title = null, MaskType? maskType = null);

        void HideLoading();

        IProgressDialog Progress(ProgressDialogConfig config);
    }
}
