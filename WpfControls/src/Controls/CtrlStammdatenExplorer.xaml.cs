/*
 * Shows master data as a tree and lets the host open records from it. Double-clicking the selected
 * node raises ShowForm with the object behind that node. Changing the selection writes the node's
 * building id into the shared Lib.Global.GebäudeId. The search box's start and stop events go
 * straight to the view model, which holds the search state. Exceptions in the handlers are shown
 * in a message box rather than passed on, and F1 opens the explorer help.
 */
#region

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Lib.Annotations;
using Lib.Enums;
using Lib.Events;
using Lib.Model;
using Lib.ViewModels.ctrlExplorer;
using WpfElements;
using Button = System.Windows.Controls.Button;
using ContextMenu = System.Windows.Controls.ContextMenu;
using MessageBox = System.Windows.MessageBox;
using UserControl = System.Windows.Controls.UserControl;

#endregion

namespace WpfControls.Controls
{
    /// <summary>
    /// Interaction logic for CtrlStammdatenExplorer.xaml
    /// </summary>
    public partial class CtrlStammdatenExplorer : UserControl
    {
        /// <summary>
        /// Created once in the constructor and set as DataContext, so the bindings and the handlers
        /// below use the same instance.
        /// </summary>
        [NotNull]
        private readonly CtrlExplorerViewModel _model;

        public CtrlStammdatenExplorer()
        {
            InitializeComponent();

            _model = new CtrlExplorerViewModel();
            DataContext = _model;
        }

        /// <summary>
        /// Carries the node's Original object, not the node's view model, so the subscriber decides
        /// which form fits that type. With no subscriber, a double-click does nothing.
        /// </summary>
        public event EventHandler<ObjectEventArgs> ShowForm;


        /// <summary>
        /// MouseDoubleClick bubbles through every ancestor TreeViewItem. The IsSelected check makes
        /// only the clicked node open its record, not its parents.
        /// </summary>
        private void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (sender is TreeViewItem item)
                {
                    if (item.IsSelected)
                    {
                        if (item.DataContext is ItemViewModel vm)
                        {
                            // Nodes without an Original, such as grouping nodes, open nothing.
                            if (vm.Original != null)
                            {
                                ShowForm?.Invoke(this, new ObjectEventArgs(vm.Original));
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                ShowException(ex, "Fehler");
            }
        }

        private void SearchBox_OnSearch(object sender, RoutedEventArgs e)
        {
            try
            {
                _model.SucheStarten();
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void SearchBox_OnSearchStop(object sender, RoutedEventArgs e)
        {
            try
            {
                _model.SucheBeenden();
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void TreeView_OnSelectedItemChanged(object sender, [NotNull] RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                if (e.NewValue is ItemViewModel item)
                {

                    int? gebäudeId = GetGebäudeId(item);

                    // Selecting a node that yields no building keeps the previously set global
                    // building id.
                    if (gebäudeId.HasValue)
                    {
                        // This writes state outside the control. Each selection of a node with a
                        // building replaces the value, so the last such selection wins.
                        Lib.Global.GebäudeId = gebäudeId;

                    }

                }
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        /// <summary>
        /// Owners and tenants are resolved through their Wohnung, which must be loaded. Any other
        /// node type yields null.
        /// </summary>
        private int? GetGebäudeId([NotNull] ItemViewModel item)
        {
            var original = item.Original;

            // Type checks run in order and the first match returns. For example, a Wohnung whose
            // GebäudeId is 7 yields 7, and TreeView_OnSelectedItemChanged then sets the global id
            // to 7.
            if (original is Gebäude gebäude)
            {
                return gebäude.Id;
            }

            if (original is Wohnung wohnung)
            {
                return wohnung.GebäudeId;
            }

            if (original is Eigentümer eigentümer)
            {
                // If Wohnung is null, this throws. The selection handler catches it and shows the
                // error, and the global building id stays unchanged.
                return eigentümer.Wohnung.GebäudeId;
            }

            if (original is Mieter mieter)
            {
                return mieter.Wohnung.GebäudeId;
            }

            return null;
        }

        private void ShowException(Exception ex, string caption = "Fehler")
        {
            MessageBoxEx.ShowException(Window.GetWindow(this), ex, caption);
        }

        private void ShowHelp()
        {
            Hilfe.Show(HilfeId.StammdatenExplorer);
        }

        private void CtrlStammdatenExplorer_OnKeyUp(object sender, [NotNull] KeyEventArgs e)
        {
            // Handled on KeyUp rather than KeyDown. Marking it handled stops the key event from
            // bubbling further, so parents do not also react to F1.
            if (e.Key == Key.F1)
            {
                e.Handled = true;
                ShowHelp();
            }
        }
    }
}
