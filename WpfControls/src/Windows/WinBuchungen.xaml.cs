/*
 * Window hosting the MyCtrlBuchungen bookings control: it can preselect a building, passes
 * account-statement positions through, closes when the control raises CloseClick and disposes the
 * control once closed.
 */
using Lib.Annotations;
using Lib.Model;
using System;
using System.Windows;
using Window = System.Windows.Window;

namespace WpfControls.Windows
{
    public partial class WinBuchungen : Window
    {
        #region Constructors

        public WinBuchungen(int? gebäudeId)
        {
            InitializeComponent();

            if (MyCtrlBuchungen != null)
            {
                MyCtrlBuchungen.CloseClick += CloseForderung;

                // Without an id no building is activated, leaving the control's own initial state.
                if (gebäudeId.HasValue)
                {
                    MyCtrlBuchungen.AktiviereGebäude(gebäudeId.Value);
                }
            }
        }

        #endregion

        #region Public Methods

        public void SetAccountStatement(int? gebäudeId, [NotNull] KontoauszugPosition kontoauszugPosition)
        {
            // Does nothing if the control is missing.
            MyCtrlBuchungen?.SetAccountStatement(gebäudeId, kontoauszugPosition);
        }

        #endregion

        #region Private Methods

        private void CloseForderung(object sender, EventArgs e)
        {
            Close();
        }

        private void WinBuchungen_OnClosed(object sender, EventArgs e)
        {
            // Throws if the control is missing, so Dispose is never reached on null.
            if (MyCtrlBuchungen == null) throw new NullReferenceException(nameof(MyCtrlBuchungen));
            MyCtrlBuchungen.Dispose();
        }

        #endregion
    }
}
