/*
 * Shows a web page inside a WPF WebBrowser and, once it has loaded, strips the header, navigation,
 * footer and selected category blocks. Any later link click and any search term are passed to
 * external processes. The constructor hooks Navigating before it sets Source, so
 * Browser_OnNavigating sees the start page first and flips _startseiteGeladen. LoadCompleted runs
 * IniSeite, which silences script errors through reflection, removes elements by id or by exact
 * class string, and appends a style block to the head. Navigated separately silences the browser
 * through the document's COM service provider.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Navigation;
using Lib;
using Lib.ViewModels;
using Lib.Tasks;
using Lib.ViewModels.frmDashboard;
using WpfElements;
using Lib.Annotations;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using mshtml;
using MessageBox = WpfElements.MessageBoxEx;
using UserControl = System.Windows.Controls.UserControl;

namespace WpfControls.Controls.Dashboard
{
    public partial class CtrlForum
    {
        [NotNull]
        private readonly ForumViewModel _model;

        /// <summary>
        /// False until the first Navigating event. It is set once and never reset in this class, so
        /// even a reload of the start page is cancelled and sent outside.
        /// </summary>
        private bool _startseiteGeladen;

        /// <summary>
        /// Browser_OnNavigating lets the initial navigation through, cancels every later one and
        /// opens its target outside the control.
        /// </summary>
        public CtrlForum()
        {
            InitializeComponent();

            // The handler is attached before Source is assigned, so the very first navigation
            // already reaches it.
            if (WebBrowser!=null)
            {
                WebBrowser.Navigating += Browser_OnNavigating;
                WebBrowser.Source = new Uri("https://forum.vendor.example/");
            }

            _model = new ForumViewModel();
            DataContext = _model;
        }



        private void WebBrowser_OnLoadCompleted(object sender, NavigationEventArgs e)
        {
            try
            {
                IniSeite();
            }
            catch (Exception ex)
            {
                ShowException(ex, "Fehler");
            }
        }

        private void IniSeite()
        {
            var browser = WebBrowser;
            // Nothing is changed until the page has a document.
            if (browser?.Document != null)
            {
                SetSilentScriptErrors();

                // The cast yields null for a document that is not an HTMLDocument. Every helper
                // below then returns without changing anything.
                var htmlDoc = browser.Document as HTMLDocument;


                RemoveElementById(htmlDoc, "header");
                RemoveElementsByClassName(htmlDoc,
                    "blockMessage blockMessage--important blockMessage--iconic js-browserWarning");
                RemoveElementsByClassName(htmlDoc, "p-nav-opposite");
                RemoveElementsByClassName(htmlDoc, "p-navSticky p-navSticky--primary");
                // Class names are compared against the whole class attribute, so the trailing
                // space here is part of what must match.
                RemoveElementsByClassName(htmlDoc, "p-navEl ");
                RemoveElementsByClassName(htmlDoc, "p-navEl-link p-navEl-link--splitMenu ");
                RemoveElementsByClassName(htmlDoc, "p-body-header");
                RemoveElementsByClassName(htmlDoc, "block block--category block--category10 collapsible-nodes");
                RemoveElementsByClassName(htmlDoc, "block block--category block--category3 collapsible-nodes");
                RemoveElementsByClassName(htmlDoc, "block block--category block--category80 collapsible-nodes");
                RemoveElementsByClassName(htmlDoc, "block block--category block--category75 collapsible-nodes");
                RemoveElementsByClassName(htmlDoc, "block block--category block--category231 collapsible-nodes");
                RemoveElementsByClassName(htmlDoc, "block block--category block--category61 collapsible-nodes");
                RemoveElementsByClassName(htmlDoc, "block block--category block--category119 collapsible-nodes");
                RemoveElementsByClassName(htmlDoc, "block block--category block--category24 collapsible-nodes");
                RemoveElementsByClassName(htmlDoc, "p-body-sidebar");
                RemoveElementsByClassName(htmlDoc,
                    "block-header--left");
                RemoveElementsByClassName(htmlDoc,
                    "p-breadcrumbs p-breadcrumbs--bottom");
                RemoveElementsByClassName(htmlDoc,
                    "block-header");
                RemoveElementById(htmlDoc, "footer");
                RemoveElementsByClassName(htmlDoc,
                    "node node--id130 node--depth2 node--forum node--unread");
                // The Payroll flavour removes one forum node and every other flavour removes the
                // other. All other removals are the same for both.
                string className = Settings.Flavour == Flavour.Payroll 
                                       ? "node node--id127 node--depth2 node--forum node--unread"
                                       : "node node--id68 node--depth2 node--forum node--unread";
                RemoveElementsByClassName(htmlDoc,className);

                var head = GetElementByTagName(htmlDoc, "head");
                if (head != null)
                {
                    // The style from GetCss is placed after the existing head content, which is
                    // kept as read.
                    var innerHtml = head.innerHTML;
                    var newInnerHtml = innerHtml + GetCss();
                    head.innerHTML = newInnerHtml;
                }
            }
        }

        private void SearchDurchführen()
        {
            if (_model == null) throw new NullReferenceException("CtrlForum.SearchDurchführen, _model == null");
            // A null or empty search text does nothing. Otherwise the text is escaped with
            // EscapeDataString (for example "a b" becomes "a%20b") and sent with the material
            // number as query parameters.
            if (!string.IsNullOrEmpty(_model.Suchtext))
            {
                var url = "http://knowhow2.vendor.example/bizportal/search.html?product=" + Global.AppSettings.MaterialNr +
                          "&searchterm=" + Uri.EscapeDataString(_model.Suchtext);
                ProcessHelper.StartProcess(url);
                // Suchtext is cleared only after the external search has been started.
                _model.Suchtext = "";
            }
        }

        private string GetCss()
        {
            // Under a width of 990px, elements with class idstats inside a Responsive element are
            // shown inline-block.
            var css =
                "<style>@media (max-width:990px) {.Responsive .idstats {display: inline-block;}}</style>";
            return css;
        }

        private IHTMLElement GetElementByTagName(HTMLDocument dom, string tagName)
        {
            // Returns the first match that is an IHTMLElement, or null when dom is null or nothing
            // matches.
            var items = dom?.getElementsByTagName(tagName);
            if (items != null)
            {
                foreach (var item in items)
                {
                    if (item is IHTMLElement element)
                    {
                        return element;
                    }
                }
            }
            return null;
        }

        private void RemoveElementById(HTMLDocument dom, string id)
        {
            if (dom != null)
            {
                var element = dom.getElementById(id);
                RemoveElement(element);
            }
        }

        private void RemoveElementsByClassName(HTMLDocument dom, string className)
        {
            // Walks every element in the document and tests className for exact string equality.
            // The class string "a b" therefore does not match an element whose class is "b a" or
            // "a b c".
            if (dom?.all != null)
            {
                foreach (var item in dom.all)
                {
                    if (item is IHTMLElement element)
                    {
                        if (element.className == className)
                        {
                            RemoveElement(element);
                        }
                    }
                }
            }
        }

        private void RemoveElement(IHTMLElement element)
        {
            if (element != null)
            {
                // parentNode and removeChild are reached through late binding on the COM object.
                // An element without a parent is left alone.
                dynamic dynElement = element;
                var parent = dynElement.parentNode;
                if (parent == null) return;
                parent.removeChild(element);
            }
        }

        /// <summary>
        /// Every navigation after the initial one is cancelled. A non-null target is handed to an
        /// external process, and a null one is just dropped.
        /// </summary>
        private void Browser_OnNavigating(object sender, [NotNull] NavigatingCancelEventArgs e)
        {
            try
            {
                // The first navigation is the start page set in the constructor, so it is let
                // through and the flag is set.
                if (!_startseiteGeladen)
                {
                    _startseiteGeladen = true;
                    return;
                }
                e.Cancel = true;
                if (e.Uri != null)
                {
                    ProcessHelper.StartProcess(e.Uri.ToString());
                }
            }
            catch (Exception ex)
            {
                ShowException(ex, "Fehler");
            }
        }

        private void SetSilentScriptErrors()
        {
            try
            {
                // Reads the WebBrowser's private field _axIWebBrowser2 by reflection. If the field
                // is absent, nothing is changed.
                var field = typeof(WebBrowser).GetField("_axIWebBrowser2",
                                                        BindingFlags.Instance | BindingFlags.NonPublic);
                if (field == null) return;
                var obj = field.GetValue(WebBrowser);
                obj?.GetType().InvokeMember(
                    "Silent",
                    BindingFlags.SetProperty,
                    null,
                    obj,
                    new object[] { true });
            }
            catch (Exception ex)
            {
                // Failures here are only logged, so the page cleanup in IniSeite goes on.
                Logger.Log(ex.ToString());
            }
        }

        private void SearchBox_OnSearch(object sender, RoutedEventArgs e)
        {
            try
            {
                SearchDurchführen();
            }
            catch (Exception ex)
            {
                ShowException(ex, "Fehler");
            }
        }

        /// <summary>
        /// COM interface declared by its GUID so that SetSilent can cast the browser's document to
        /// it and call QueryService.
        /// </summary>
        [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
         Guid("6d5140c1-7436-11ce-8034-00aa006009fa")]
        private interface IOleServiceProvider
        {
            [PreserveSig]
            int QueryService([In] ref Guid guidService, [In] ref Guid riid,
                             [MarshalAs(UnmanagedType.IDispatch)] out object ppvObject);
        }

        /// <summary>
        /// Silencing is repeated after each navigation through SetSilent. This path does not depend
        /// on the reflection used in IniSeite.
        /// </summary>
        private void WebBrowser_OnNavigated(object sender, NavigationEventArgs e)
        {
            try
            {
                SetSilent(WebBrowser, true);
            }
            catch (Exception ex)
            {
                ShowException(ex, "Fehler");
            }
        }

        public static void SetSilent(WebBrowser browser, bool silent)
        {
            // A null browser throws. A document that is not an IOleServiceProvider, including a
            // null one, makes the method return without change.
            if (browser == null) throw new ArgumentNullException("browser");

            // get an IWebBrowser2 from the document
            if (!(browser.Document is IOleServiceProvider sp)) return;
            var IID_IWebBrowserApp = new Guid("0002DF05-0000-0000-C000-000000000046");
            var IID_IWebBrowser2 = new Guid("D30C1661-CDAF-11d0-8A3E-00C04FC9E26E");

            // The HRESULT from QueryService is ignored. When no object comes back, the
            // null-conditional operator skips the property set.
            sp.QueryService(ref IID_IWebBrowserApp, ref IID_IWebBrowser2, out var webBrowser);
            // Silent is set on the returned object through an IDispatch property put.
            webBrowser?.GetType().InvokeMember("Silent", BindingFlags.Instance | BindingFlags.Public | BindingFlags.PutDispProperty, null, webBrowser, new object[] { silent });
        }


        private void ShowException(Exception ex, string caption = "Fehler")
        {
            MessageBox.ShowException(Window.GetWindow(this), ex, caption);
        }
    }
}
