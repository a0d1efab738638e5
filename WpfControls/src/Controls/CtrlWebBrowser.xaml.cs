/*
 * Shows HTML pages from the Sites folder under the application path in a WebBrowser and gives page
 * script a ScriptManager object to call back into the application. Most ScriptManager methods turn
 * a script call into a string-key path and send it to the main window through IStringMenüSupport.
 * A path is either a single command name or "Schriftverkehr" followed by a document name. The
 * remaining methods build news HTML from XML, write log lines, show messages, open links
 * externally or show the video dialog. F1 opens help for the HilfeId passed with the most recent
 * SetHtml.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter.Events;
using Lib;
using Lib.Annotations;
using Lib.Enums;
using Lib.Events;
using Lib.Helpers;
using Lib.Interfaces;
using Lib.Model;
using Lib.Tasks;
using WpfElements;
using WpfControls.Forms;

namespace WpfControls.Controls {
   /// <summary>
   /// Interaction logic for CtrlWebBrowser.xaml
   /// </summary>
   public partial class CtrlWebBrowser {
      /// <summary>
      /// Set by SetHtml and read by ShowHelp when F1 is pressed.
      /// </summary>
      private HilfeId _hilfeId;

      public CtrlWebBrowser() {
         InitializeComponent();
         // The WebBrowser exposes this object to page script as window.external, so every public
         // ScriptManager method can be called from the page.
         if (Browser != null) Browser.ObjectForScripting = new ScriptManager(this);
      }

      [PublicAPI]
      public void SetHtml(string htmlName, HilfeId hilfeId) {
         try {
            // The help id is stored before navigation, so F1 uses it even if building the Uri
            // fails.
            _hilfeId = hilfeId;
            string applicationPath = Global.ApplicationPath;
            // htmlName is appended under the Sites folder by plain concatenation. A malformed
            // result throws UriFormatException, which is shown in the error dialog.
            Uri         path             = new Uri("file:///" + applicationPath + "/Sites/" + htmlName);
            if (Browser != null) Browser.Source = path;
         } catch (Exception ex) {
            ShowException(ex);
         }
      }

      private void ShowHelp() {
         Hilfe.Show(_hilfeId);
      }

      private void CtrlWebBrowser_OnKeyDown(object sender, [NotNull] KeyEventArgs e) {
         if (e.Key == Key.F1) {
            e.Handled = true;
            ShowHelp();
         }
      }

      private void ShowException(Exception ex, string caption = "Fehler")
      {
         WpfElements.MessageBoxEx.ShowException(Window.GetWindow(this), ex, caption);
      }

      #region Browser Callback

      /// <summary>
      /// WebBrowser accepts only a public, COM-visible type as ObjectForScripting, so this
      /// attribute is required.
      /// </summary>
      [System.Runtime.InteropServices.ComVisible(true)]
      public class ScriptManager {
         [NotNull]
         private readonly CtrlWebBrowser _parent;

         public ScriptManager([NotNull]CtrlWebBrowser parent) {
            _parent = parent;
         }

         /// <summary>
         /// Each loop pass writes one "tr" div with up to two "td" cells, and i advances once or
         /// twice per pass. Example with five items: the rows hold items 0 and 1, 2 and 3, and then
         /// 4 alone. Null entries are skipped, but their row is still written, so a row can be
         /// empty. The returned string goes back to the calling script.
         /// </summary>
         public object GetDetailNewsXml(string xml) {
            Logger.Log("CtrlWebBrowser.GetDetailNewsXml(xml)");
            Logger.IndentLevel++;
            var sb = new StringBuilder();

            var items = NachrichtenHelper.GetNachrichtenFromXml(xml);

            var count = items.Count;
            for (int i = 0; i < count;) {
               sb.Append(@" <div class=""tr"">");
               var nachricht = items[i];
               if (nachricht != null) {
                  AddArtikel(sb, nachricht);
               }
               i++;
               if (i < count) // zweite Zelle einfügen
               {
                  nachricht = items[i];
                  if (nachricht != null) {
                     AddArtikel(sb, nachricht);
                  }
                  i++;
               }
               sb.Append("</div>");
            }
            Logger.IndentLevel--;

            var result = sb.ToString();
            return result;
         }

         /// <summary>
         /// Title, image URL and description are HTML-encoded. The link URL is JS-escaped first and
         /// then HTML-encoded, because it sits inside a single-quoted script string within a
         /// double-quoted onclick attribute.
         /// </summary>
         private void AddArtikel([NotNull]StringBuilder sb, [NotNull]Nachricht nachricht) {
            sb.Append(@" <div class=""td"">");
            sb.Append("<article>");

            sb.Append("<h1>" + WebUtility.HtmlEncode(nachricht.Titel) + "</h1>");
            sb.Append("<img src=\"" + WebUtility.HtmlEncode(nachricht.BildUrl) + "\">");
            sb.Append("<p>");
            sb.Append(WebUtility.HtmlEncode(nachricht.Beschreibung));
            sb.Append("<a href=\"#\" onclick=\"ShowLink('" + WebUtility.HtmlEncode(JsStringEncode(nachricht.Url)) + "')\">weiterlesen</a>");
            sb.Append("</p>");

            sb.Append("</div>");
         }

         private static string JsStringEncode(string value) {
            if (string.IsNullOrEmpty(value)) return string.Empty;
            var sb = new StringBuilder(value.Length);
            foreach (char c in value) {
               if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '.' || c == '/' || c == ':' || c == '-' || c == '_' || c == '?' || c == '=' || c == '%' || c == '#' || c == '+' || c == ',' || c == '~') {
                  sb.Append(c);
               } else {
                  sb.Append("\\u").Append(((int)c).ToString("x4"));
               }
            }
            return sb.ToString();
         }


         /// <summary>
         /// Each of these commands sends its own method name as the single key, so the main
         /// window's key must match that name.
         /// </summary>
         public void ImportDb() {
            Logger.Log("frmWebBrowser.ImportDb()");
            MenüClickCall(nameof(ImportDb));
         }

         public void NewDb() {
            Logger.Log("frmWebBrowser.NewDb()");
            MenüClickCall(nameof(NewDb));
         }

         public void ShowAdressen() {
            MenüClickCall(nameof(ShowAdressen));
         }

         public void ShowBuchungen() {
            MenüClickCall(nameof(ShowBuchungen));
         }

         public void ShowOffenePosten() {
            MenüClickCall(nameof(ShowOffenePosten));
         }

         public void ShowZahlungsverkehr() {
            MenüClickCall(nameof(ShowZahlungsverkehr));
         }

         public void ShowGebaeude() {
            // The key is spelled with ä, which differs from the method name, so nameof cannot be
            // used here.
            MenüClickCall("ShowGebäude");
         }

         public void ShowEinzelabrechnung() {
            MenüClickCall(nameof(ShowEinzelabrechnung));
         }

         public void Log(string text) {
            Logger.Log(text);
         }

         public void ShowMessage(string message) {
            // No owner window is passed, so the message box is not tied to this control's window.
            WpfElements.MessageBoxEx.Show(null, message);
         }

         /// <summary>
         /// Die Url im externen Browser anzeigen
         /// </summary>
         public void ShowLink(string url) {
            ServicecenterHelper.StartExplorer(url);
         }

         public void ShowVideos() {
            // The video dialog is owned by the window that contains the parent control.
            DlgVideos.ShowMe(Window.GetWindow(_parent));
         }

         public void ShowEigentuemerliste1() {
            // Each document shortcut sends a fixed document name under "Schriftverkehr". The main
            // window receives these strings exactly as written, so each one must match its key
            // there.
            MenüSchriftverkehr("Eigentümerliste");
         }

         public void ShowMieterliste1() {
            MenüSchriftverkehr("Mieterliste");
         }

         public void ShowEigentuemerliste2() {
            MenüSchriftverkehr("Eigentümerliste2");
         }

         public void ShowMieterliste2() {
            MenüSchriftverkehr("Mieterliste2");
         }

         public void ShowSepaMandatesList() {
            MenüSchriftverkehr("SepaMandatesList");
         }

         public void ShowAnschreibenGesamtkostenabrechnung() {
            MenüSchriftverkehr("Anschreiben Gesamtkostenabrechnung");
         }

         public void ShowEinladungZurEigentuemerversammlung() {
            MenüSchriftverkehr("Einladung Eigentümerversammlung");
         }

         public void ShowAnwesenheitsliste() {
            MenüSchriftverkehr("Anwesenheitsliste");
         }

         public void ShowInstandhaltungWeg() {
            MenüSchriftverkehr("Instandhaltung WEG");
         }

         public void ShowBeschlussZurInstandhaltungsruecklageWeg() {
            MenüSchriftverkehr("Beschluss zur Instandhaltungsrücklage WEG");
         }

         public void ShowAbleseprotokollDerHeizkostenverteiler() {
            MenüSchriftverkehr("Ableseprotokoll der Heizkostenverteiler");
         }

         public void ShowAnschreibenMieterabrechnung() {
            MenüSchriftverkehr("Anschreiben Nebenkostenabrechnung");
         }

         public void ShowErsteMietmahnungMitLastschriftverfahren() {
            MenüSchriftverkehr("Erste Mietmahnung mit Lastschriftverfahren");
         }

         public void ShowErsteMietmahnungOhneLastschriftverfahren() {
            MenüSchriftverkehr("Erste Mietmahnung ohne Lastschriftverfahren");
         }

         public void ShowZweiteMietmahnungMitKuendigungsandrohung() {
            MenüSchriftverkehr("Zweite Meitmahnung mit Kündigungsandrohung");
         }

         public void ShowAbleseterminHeizkostenverteiler() {
            MenüSchriftverkehr("Bekanntmachung Ablesetermin Heizkostenverteiler");
         }

         public void ShowAbleseterminWasserzahler() {
            MenüSchriftverkehr("Bekanntmachung des Ablesetermins für die Wasserzähler");
         }

         public void ShowHeizkostenerhoehung() {
            MenüSchriftverkehr("Heizkostenerhöhung");
         }

         public void ShowNebenkostenerhoehung() {
            MenüSchriftverkehr("Nebenkostenerhöhung");
         }

         public void ShowAnschreibenMietminderungWiderspruchDesVermieters() {
            MenüSchriftverkehr("Anschreiben Mietminderung widerspruch des Vermieters");
         }

         public void ShowFristloseKuendigungWegenStaendigenMietrueckstands() {
            MenüSchriftverkehr("Fristlose Kündigung wegen ständigen Mietrückstands");
         }

         public void ShowKuendigungWegenVerstossesGegenHausordnung() {
            MenüSchriftverkehr("Kündigung wegen Verstosses gegen Hausordnung");
         }

         public void ShowVorstellungDesVerwalters() {
            MenüSchriftverkehr("VerwalterVorstellung");
         }

         public void ShowNichtEingeloesteLastschrift() {
            MenüSchriftverkehr("Nichtzahlung Lastschrift Kosten");
         }

         public void ShowAdressaenderung() {
            MenüSchriftverkehr("Adressänderung");
         }

         public void ShowAenderungTelefonnummer() {
            MenüSchriftverkehr("Telefonänderung");
         }

         public void ShowGaragenordnung() {
            MenüSchriftverkehr("Garagenordnung");
         }

         public void ShowHausordnung1() {
            MenüSchriftverkehr("Hausordnung1");
         }

         public void ShowHausordnung2() {
            MenüSchriftverkehr("Hausordnung2");
         }

         public void ShowSaunaordnung() {
            MenüSchriftverkehr("Saunaordnung");
         }

         public void ShowSelbstauskunftMieter() {
            MenüSchriftverkehr("Selbstauskunft Mieter");
         }

         public void ShowMietminderungCheckliste() {
            MenüSchriftverkehr("Mietminderung Checkliste");
         }

         private void MenüSchriftverkehr(string key) {
            // Builds the two-part key path: the group "Schriftverkehr" first, then the document
            // name.
            MenüClickCall(new[] { "Schriftverkehr", key });
         }

         private void MenüClickCall(string key) {
            MenüClickCall(new[] { key });
         }

         private void MenüClickCall(string[] keys) {
            // Nothing happens if the main window does not implement IStringMenüSupport. The
            // ScriptManager itself is passed as the sender.
            if (Global.MainWindow is IStringMenüSupport m) m.Menü_Click(this, new StringsEventArgs(keys));
         }
      }
      #endregion

   }
}
