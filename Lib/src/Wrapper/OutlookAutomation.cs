/*
 * Drives Outlook through COM in two ways. StartOutlook, GetMapiFolder, AddContact and ExitOutlook
 * use late binding via reflection on one application object held in _outlook, with the folder
 * items object cached in _mapifolder after its first lookup. GetAdressen instead creates its own
 * early-bound application through the interop types, copies each contact into an Adresse and
 * releases the COM objects it took. Disposing quits the late-bound instance if one was started.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using Lib.Annotations;
using Lib.Extensions;
using Lib.Model;
using outlook=Microsoft.Office.Interop.Outlook;

namespace Lib.Wrapper
{
   public class OutlookAutomation : IDisposable
   {
      bool _disposed;

      #region IDisposable Members

      public void Dispose()
      {
         Dispose(true);
         GC.SuppressFinalize(this);
      }

      protected virtual void Dispose(bool disposing)
      {
         // ExitOutlook runs at most once and only when an instance was created; _disposed is set
         // even when nothing was started.
         if (!_disposed && _outlook != null)
         {
            ExitOutlook();
            _outlook = null;
         }

         _disposed = true;
      }

      #region Destruktor

      /// <summary>
      /// Takes the same path as Dispose when the object is collected undisposed.
      /// </summary>
      ~OutlookAutomation()
      {
         Dispose(false); 
      }
      #endregion Destruktor

      #endregion

      private object _outlook;
      private object _mapifolder;

      public object StartOutlook()
      {
         // Passing true makes GetTypeFromProgID throw when the ProgID is not registered rather
         // than return null.
         var outlooktype = Type.GetTypeFromProgID("Outlook.Application", true);
         if (outlooktype == null)
         {
            throw new NullReferenceException("outlooktype");
         }

         _outlook = Activator.CreateInstance(outlooktype);
         return _outlook;
      }

      public object GetMapiFolder()
      {
         if (_outlook == null)
         {
            StartOutlook();
         }

         // Cached after the first lookup, so later calls, including both calls in AddContact,
         // reuse the same object even if StartOutlook runs again.
         if (_mapifolder == null)
         {
            if (_outlook == null) throw new NullReferenceException("_outlook");
            var ns = _outlook.GetType().InvokeMember(
               "GetNamespace", BindingFlags.InvokeMethod, null, _outlook, new object[] { "MAPI" });

            if (ns == null)
            {
               throw new NullReferenceException("GetNamespace");
            }

            object folder = ns.GetType().InvokeMember(
               "GetDefaultFolder", BindingFlags.InvokeMethod, null, ns, new object[] { 10 });  ////Adressen 10  gut wäre auch outFolderContacts

            _mapifolder = ns.GetType().InvokeMember(
               "Items", BindingFlags.InvokeMethod, null, folder, null);  //adress book
         }

         return _mapifolder;
      }

      [NotNull]
      public List<Adresse> GetAdressen()
      {
         var retour = new List<Adresse>();

          outlook.Application app = null;
         outlook.NameSpace nameSpace = null;
         outlook.MAPIFolder contacts = null;

         try
         {
             // This instance is independent of _outlook and is released in the finally block, not
             // quit.
             app = (outlook.Application)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("0006F03A-0000-0000-C000-000000000046")));
             nameSpace = app.GetNamespace("MAPI");

             if (nameSpace == null)
            {
               throw new NullReferenceException("nameSpace");
            }

             contacts = nameSpace.GetDefaultFolder(outlook.OlDefaultFolders.olFolderContacts);

            if (contacts == null)
            {
               throw new NullReferenceException("contacts");
            }

            if (contacts.Items == null)
            {
               throw new NullReferenceException("contacts.Items");
            }

            // Office collections are indexed from 1 to Count; entries that are not ContactItem are
            // skipped.
            for (int i = 1; i <= contacts.Items.Count; i++)
            {
                if (contacts.Items[i] is outlook.ContactItem item)
                {
                    // When the mailing address is the home address, home data fills slot 1 and
                    // business data slot 2; otherwise business goes to slot 1 and home to slot 2.
                    var istPrivat = item.MailingAddress == item.HomeAddress;
                  var adr = new Adresse();
                  // Each value passes through SubstringMax with its target field's limit: 50 for
                  // Firma, 30 for names, Strasse and Ort, 10 for Plz, 16 for phone and fax
                  // numbers, 100 for Email1.
                  adr.Firma = item.CompanyName.SubstringMax(50);
                  adr.Vorname = item.FirstName.SubstringMax(30);
                  adr.Nachname = item.LastName.SubstringMax(30);
                  adr.Strasse1 = (istPrivat ? item.HomeAddressStreet : item.BusinessAddressStreet).SubstringMax(30);
                  adr.Plz1 = (istPrivat ? item.HomeAddressPostalCode : item.BusinessAddressPostalCode).SubstringMax(10);
                  adr.Ort1 = (istPrivat ? item.HomeAddressCity : item.BusinessAddressCity).SubstringMax(30);
                  adr.Telefon1 = (istPrivat ? item.HomeTelephoneNumber : item.BusinessTelephoneNumber).SubstringMax(16);
                  adr.Telefax1 = (istPrivat ? item.HomeFaxNumber : item.BusinessFaxNumber).SubstringMax(16);
                  adr.Strasse2 = (!istPrivat ? item.HomeAddressStreet : item.BusinessAddressStreet).SubstringMax(30);
                  adr.Plz2 = (!istPrivat ? item.HomeAddressPostalCode : item.BusinessAddressPostalCode).SubstringMax(10);
                  adr.Ort2 = (!istPrivat ? item.HomeAddressCity : item.BusinessAddressCity).SubstringMax(30);
                  adr.Telefon2 = (!istPrivat ? item.HomeTelephoneNumber : item.BusinessTelephoneNumber).SubstringMax(16);
                  adr.Telefax2 = (!istPrivat ? item.HomeFaxNumber : item.BusinessFaxNumber).SubstringMax(16);
                  adr.Mobil1 = item.MobileTelephoneNumber.SubstringMax(16);
                  adr.Email1 = item.Email1Address.SubstringMax(100);
                  // Drops the item's COM reference right after its values are copied into adr.
                  Marshal.ReleaseComObject(item);
                  retour.Add(adr);
               }
            }
         }
         finally
         {
            // Released in reverse order of acquisition; each is checked for null because an
            // exception may leave later ones unassigned.
            if (contacts != null)
            {
               Marshal.ReleaseComObject(contacts);
            }

            if (nameSpace != null)
            {
               Marshal.ReleaseComObject(nameSpace);
            }

            if (app != null)
            {
               Marshal.ReleaseComObject(app);
            }
         }

         return retour;
      }

      private void SetAdressField([NotNull] object contact, string field, string value)
      {
         // Sets a property by name through late binding; an unknown name or rejected value
         // surfaces as an exception from InvokeMember.
         contact.GetType().InvokeMember(field, BindingFlags.SetProperty, null, contact, new object[] { value });
      }

      public void AddContact(
         string firma, string vorname, string nachname,
         string strasse1, string plz1, string ort1, string telefon1, string handy1, string fax1, string mail1, string web1,
         string strasse2, string plz2, string ort2, string telefon2, string handy2, string fax2, string mail2, string web2)
      {
         var contact = GetMapiFolder().GetType().InvokeMember("Add", BindingFlags.InvokeMethod, null, GetMapiFolder(), null);

         SetAdressField(contact, "FirstName", vorname);
         SetAdressField(contact, "LastName", nachname);
         // The file-as text is the last name alone, or last name, comma and first name when one is
         // given: B and A give "B, A".
         var x = nachname;
         if (vorname.Length > 0)
         {
            x += ", " + vorname;
         }
         SetAdressField(contact, "fileas", x);
         SetAdressField(contact, "CompanyName", firma);
         // The first parameter set goes to the business fields, the second to the home fields;
         // web1 becomes the business home page.
         SetAdressField(contact, "BusinessAddressStreet", strasse1);
         SetAdressField(contact, "BusinessAddressPostalCode", plz1);
         SetAdressField(contact, "BusinessAddressCity", ort1);
         SetAdressField(contact, "BusinessTelephoneNumber", telefon1);
         SetAdressField(contact, "MobileTelephoneNumber", handy1);
         SetAdressField(contact, "BusinessFaxNumber", fax1);
         SetAdressField(contact, "Email1Address", mail1);

         //second address set's
         SetAdressField(contact, "HomeAddressStreet", strasse2);
         SetAdressField(contact, "HomeAddressPostalCode", plz2);
         SetAdressField(contact, "HomeAddressCity", ort2);
         SetAdressField(contact, "HomeTelephoneNumber", telefon2);
         SetAdressField(contact, "HomeFaxNumber", fax2);
         SetAdressField(contact, "Email2Address", mail2);
         SetAdressField(contact, "BusinessHomePage", web1);  //Homepage

         // Nothing is stored until Save is called on the new item.
         contact.GetType().InvokeMember("Save", BindingFlags.InvokeMethod, null, contact, null);
      }

      public void ExitOutlook()
      {
         // Does nothing when no instance was started; it leaves _outlook set, which Dispose clears
         // afterwards.
         _outlook?.GetType().InvokeMember(
            "Quit", BindingFlags.InvokeMethod, null, _outlook, null);
      }
   }
}
