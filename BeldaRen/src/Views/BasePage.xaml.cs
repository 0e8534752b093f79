/*
 * Base Xamarin.Forms page that stores the service factory, user and vehicle products it is given,
 * and binds its layout to its own properties. Each time the page appears, it rebuilds AppStatus as
 * a pipe-separated line of environment, user, chassis and SDK version. Derived pages pass their
 * state in through the four-argument constructor. With the parameterless one the factory stays
 * null, so no status line is built.
 */
using Acr.UserDialogs;
using BeldaRen.Factory;
using System;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.Logging;
using Torronix.Apis.Security.Users;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BasePage : ContentPage
    {
        protected readonly IServiceFactory serviceFactory;
        protected Product vdaProduct;
        protected Product physicalProduct;

        public const string CSDK_VERSION = "1.3.0";
        bool working;
        string workingText;
        string appStatus;
        string userId;
        string chessisId;

        protected User user;

        protected IServiceFactory ServiceFactory => serviceFactory;
        protected Product VdaProduct => vdaProduct;
        protected User User => user;
        protected User CurrentUser => user;
        protected ILog Log => serviceFactory.Log;

        public BasePage()
        {
            try
            {
                // Binding to the page itself lets the layout's bindings resolve against AppStatus,
                // Working and the other properties below.
                BindingContext = this;
                InitializeComponent();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so the binding context and layout exist
        /// before the state is stored; physicalProduct is null when no vehicle is connected.
        /// </summary>
        public BasePage(IServiceFactory serviceFactory, Product product, User user, Product physicalProduct = null)
            : this()
        {
            try
            {
                this.user = user;
                this.serviceFactory = serviceFactory;
                vdaProduct = product;
                this.physicalProduct = physicalProduct;
            }
            catch (Exception) { }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            UpdateAppStatus();
        }

        /// <summary>
        /// Shows or hides the app's loading indicator.
        /// </summary>
        protected void ShowLoading(bool show)
        {
            if (show)
            {
                UserDialogs.Instance.ShowLoading();
            }
            else
            {
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Takes the focus from the page's focused entry, which closes the on-screen keyboard.
        /// </summary>
        protected void HideKeyboard()
        {
            Unfocus(this);
        }

        private static void Unfocus(Element element)
        {
            if (element is VisualElement visualElement && visualElement.IsFocused)
            {
                visualElement.Unfocus();
            }

            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                Unfocus(child);
            }
        }

        protected void UpdateAppStatus()
        {
            try
            {
                if (serviceFactory == null)
                {
                    return;
                }
                // Cleared first so that, if a later step throws, the swallowed exception leaves an
                // empty status rather than the previous one.
                AppStatus = string.Empty;
                // For example, environment "Test", user "abc" and no physical product give "Test |
                // abc | Not connected | CSDK 1.3.0".
                string text = serviceFactory.Environment;

                if (user != null)
                {
                    text = text + " | " + user.UserId;
                }
                else
                {
                    text += " | Not logged in";
                }

                if (physicalProduct != null)
                {
                    // The chassis comes from the physical product, not from vdaProduct.
                    text += string.Format(" | {0}", physicalProduct.ProductId.ChassisId);
                }
                else
                {
                    text += " | Not connected";
                }

                text += " | CSDK 1.3.0";
                AppStatus = text;
            }
            catch (Exception) { }
        }

        public string AppStatus
        {
            get
            {
                return appStatus;
            }

            set
            {
                appStatus = value;
                OnPropertyChanged("AppStatus");
            }
        }

        public bool Working
        {
            get
            {
                return working;
            }

            set
            {
                working = value;
                OnPropertyChanged("Working");
            }
        }

        public string UserId
        {
            get
            {
                // Every read returns App.UserId and overwrites the backing field, so a value set
                // here lasts only until the next read.
                return userId = App.UserId;
            }

            set
            {
                userId = value;
                OnPropertyChanged("UserId");
            }
        }

        public string ChessisId
        {
            get
            {
                // Like UserId, every read replaces the stored value with App.ChessisNumber.
                return chessisId = App.ChessisNumber;
            }

            set
            {
                chessisId = value;
                OnPropertyChanged("ChessisId");
            }
        }

        public string WorkingStatusText
        {
            get
            {
                return workingText;
            }

            set
            {
                workingText = value;
                OnPropertyChanged("WorkingStatusText");
            }
        }
    }
}
