// Stands in for Rg.Plugins.Popup's popup navigation: popups are shown as modal pages of the main page.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Services
{
    /// <summary>
    /// Each popup is pushed as a modal page of the application's main page, so the platform shows it
    /// over the current page.
    /// </summary>
    internal class PopupNavigationImpl : IPopupNavigation
    {
        readonly List<PopupPage> popupStack = new List<PopupPage>();
        Application trackedApplication;

        public IReadOnlyList<PopupPage> PopupStack
        {
            get
            {
                lock (popupStack)
                {
                    return popupStack.ToList();
                }
            }
        }

        public Task PushAsync(PopupPage page, bool animate = true)
        {
            return Device.InvokeOnMainThreadAsync(async () =>
            {
                var application = Application.Current;
                if (trackedApplication != application)
                {
                    // A popup closed by the platform (the back button) leaves the stack too.
                    application.ModalPopped += OnModalPopped;
                    trackedApplication = application;
                }

                lock (popupStack)
                {
                    popupStack.Add(page);
                }

                await application.MainPage.Navigation.PushModalAsync(page, animate);
                // A popup navigates through the page under it, as it has no navigation of its own.
                page.Parent = application.MainPage;
            });
        }

        public Task PopAsync(bool animate = true)
        {
            PopupPage page;
            lock (popupStack)
            {
                if (popupStack.Count == 0)
                {
                    throw new IndexOutOfRangeException("No Page in PopupStack");
                }

                page = popupStack[popupStack.Count - 1];
            }

            return RemovePageAsync(page, animate);
        }

        public Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            return Device.InvokeOnMainThreadAsync(async () =>
            {
                lock (popupStack)
                {
                    popupStack.Remove(page);
                }

                var navigation = Application.Current.MainPage.Navigation;
                if (navigation.ModalStack.LastOrDefault() == page)
                {
                    await navigation.PopModalAsync(animate);
                }
            });
        }

        void OnModalPopped(object sender, ModalPoppedEventArgs e)
        {
            if (e.Modal is PopupPage page)
            {
                lock (popupStack)
                {
                    popupStack.Remove(page);
                }
            }
        }
    }
}
