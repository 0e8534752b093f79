// Stands in for Xamarin.Forms.Platform.Android's page bookkeeping: which pages are on screen, their Appearing and Disappearing, the modal stack.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;

namespace BeldaRen.Host.Platform
{
    /// <summary>
    /// Keeps the pages' lifecycle in step with what is on screen, as the renderers do on the
    /// device: a page that comes into view is platform-enabled and gets Appearing, one that
    /// leaves it gets Disappearing.
    /// A new main page replaces the modal pages too.
    /// </summary>
    public class PageLifecycle
    {
        readonly Application application;
        List<Page> shown = new List<Page>();
        Page mainPage;

        public PageLifecycle(Application application)
        {
            this.application = application;
        }

        /// <summary>
        /// The pages on screen, outermost first: the main page and the pages it shows, then each
        /// modal page and the pages it shows.
        /// </summary>
        public static List<Page> VisiblePages(Application application)
        {
            var pages = new List<Page>();
            AddChain(pages, application.MainPage);
            foreach (var modal in application.NavigationProxy.ModalStack)
            {
                AddChain(pages, modal);
            }

            return pages;
        }

        /// <summary>
        /// Runs after each piece of UI work.
        /// </summary>
        public void Sync()
        {
            if (application.MainPage != mainPage)
            {
                if (mainPage != null)
                {
                    ClearModalStack();
                }

                mainPage = application.MainPage;
            }

            var now = VisiblePages(application);
            if (now.SequenceEqual(shown))
            {
                return;
            }

            var before = shown;
            shown = now;
            foreach (var page in now)
            {
                // A page on screen has its renderer; alerts it asked for before then are shown now.
                page.IsPlatformEnabled = true;
            }

            foreach (var page in Enumerable.Reverse(before).Where(p => !now.Contains(p)))
            {
                page.SendDisappearing();
            }

            foreach (var page in now.Where(p => !before.Contains(p)))
            {
                page.SendAppearing();
            }
        }

        /// <summary>
        /// Closes a modal page as the platform does: the application hears ModalPopping and
        /// ModalPopped around the pop.
        /// </summary>
        public void PopModal()
        {
            var modal = application.NavigationProxy.ModalStack.LastOrDefault();
            if (modal == null)
            {
                return;
            }

            if (!(bool)Call("OnModalPopping", modal))
            {
                return;
            }

            application.NavigationProxy.PopModalAsync(false);
            Call("OnModalPopped", modal);
        }

        void ClearModalStack()
        {
            while (application.NavigationProxy.ModalStack.Count > 0)
            {
                var modal = application.NavigationProxy.ModalStack.Last();
                application.NavigationProxy.PopModalAsync(false);
                Call("OnModalPopped", modal);
            }
        }

        object Call(string method, Page modal)
        {
            return typeof(Application).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(application, new object[] { modal });
        }

        static void AddChain(List<Page> pages, Page page)
        {
            while (page != null)
            {
                pages.Add(page);
                switch (page)
                {
                    case NavigationPage navigation:
                        page = navigation.CurrentPage;
                        break;
                    case FlyoutPage flyout:
                        if (flyout.IsPresented && flyout.Flyout != null)
                        {
                            pages.Add(flyout.Flyout);
                        }

                        page = flyout.Detail;
                        break;
                    case TabbedPage tabbed:
                        page = tabbed.CurrentPage;
                        break;
                    case CarouselPage carousel:
                        page = carousel.CurrentPage;
                        break;
                    default:
                        page = null;
                        break;
                }
            }
        }
    }
}
