/*
 * Connects native structures to managed objects and runs parts of module startup and shutdown.
 * Most Init routines either allocate a managed object and store a GCHandle to it in the struct's
 * pointer field, or set that field to null. The matching Get routines turn the pointer back into a
 * GCHandle and cast its Target, and most Free routines release the handle and clear the field, so
 * Init comes first and Free comes last. Two parallel sets of vector helpers grow, allocate, fill
 * and destroy transaction items. A reference-counted lock guards the encoded exit-function lists
 * that the _initatexit routines create and _atexit_helper extends.
 */
using System;
using System.Runtime.InteropServices;
using DDBAC.Net;
using DDBAC.Net.CardTerminal;
using System.Xml;
using DDBAC.Net.GK;

internal partial class Module1
{
    /// <summary>
    /// Compared with the exception record's code in TerminateOnCppException to pick out C++
    /// exceptions.
    /// </summary>
    private const uint CppExceptionCode = 0xE06D7363;
    /// <summary>
    /// Reason values 0 and 1 are the Win32 DllMain detach and attach codes;
    /// __scrt_is_safe_for_managed_code tests against them.
    /// </summary>
    private const uint DllProcessDetach = 0;
    private const uint DllProcessAttach = 1;

    /// <summary>
    /// Appends a Status child with StatusCode holding the numeric code and StatusDesc holding the
    /// text; existing Status elements are kept.
    /// </summary>
    static internal void AddStatus(XmlNode aElement, ErrorCodes nErrorCode, string sDescription)
    {
        // Elements are created through OwnerDocument, which is null for an XmlDocument itself, so
        // aElement must be a node inside a document and not the document node.
        XmlElement elStatus = aElement.OwnerDocument.CreateElement("Status");
        aElement.AppendChild(elStatus);

        XmlElement elErrorCode = aElement.OwnerDocument.CreateElement("StatusCode");
        // The enum is cast to int first, so the text is the decimal value; a code whose value is 5
        // is written as "5", not as the member name.
        elErrorCode.InnerText = Convert.ToString((int)nErrorCode);
        elStatus.AppendChild(elErrorCode);

        XmlElement elErrorDesc = aElement.OwnerDocument.CreateElement("StatusDesc");
        elErrorDesc.InnerText = sDescription;
        elStatus.AppendChild(elErrorDesc);
    }

    /// <summary>
    /// Always returns 0; the new BACSyntax stays reachable through the handle until FreeSyntax
    /// releases it.
    /// </summary>
    static internal unsafe int InitSyntax(CBACSyntax* syntax)
    {
        // The handle's IntPtr, not the object's address, goes into pSyn; GetSyntaxFromPtr depends
        // on this to recover the object.
        IntPtr handle = (IntPtr)GCHandle.Alloc(new BACSyntax());
        syntax->pSyn = handle.ToPointer();
        return 0;
    }

    /// <summary>
    /// Undoes InitSyntax; a zero pointer skips the free, so a second call after the field is
    /// cleared does nothing.
    /// </summary>
    static internal unsafe void FreeSyntax(CBACSyntax* syntax)
    {
        // The handle is read through a 32-bit cast, so this code assumes a 32-bit process.
        var address = (uint)syntax->pSyn;
        if (address != 0)
        {
            IntPtr handlePtr = new IntPtr(address);
            GCHandle handle = (GCHandle)handlePtr;
            handle.Free();
        }
        // Clearing the field after the free makes later Free calls see zero and skip the handle.
        syntax->pSyn = null;
    }

    /// <summary>
    /// p must be a live handle made by GCHandle.Alloc; a zero pointer makes the GCHandle conversion
    /// throw InvalidOperationException, and a target of another type makes the cast throw
    /// InvalidCastException.
    /// </summary>
    static internal unsafe BACSyntax GetSyntaxFromPtr(void* p)
    {
        IntPtr handlePtr = new IntPtr(p);
        GCHandle handle = (GCHandle)handlePtr;
        return (BACSyntax)handle.Target;
    }

    /// <summary>
    /// Unlike InitSyntax, no object is allocated; pSyn stays null until other code stores a handle,
    /// and FreeSyntaxElement skips a null field.
    /// </summary>
    static internal unsafe int InitSyntaxElement(CBACSyntaxElement* element)
    {
        element->pSyn = null;
        return 0;
    }

    static internal unsafe void FreeSyntaxElement(CBACSyntaxElement* element)
    {
        var address = (uint)element->pSyn;
        if (address != 0)
        {
            IntPtr handlePtr = new IntPtr(address);
            GCHandle handle = (GCHandle)handlePtr;
            handle.Free();
        }
        element->pSyn = null;
    }

    static internal unsafe BACSyntaxElement GetSyntaxElementFromPtr(void* p)
    {
        IntPtr handlePtr = new IntPtr(p);
        GCHandle handle = (GCHandle)handlePtr;
        return (BACSyntaxElement)handle.Target;
    }

    /// <summary>
    /// The text is read as ANSI up to the first zero byte; a null pszData gives a null string
    /// passed to BACTrace.Write.
    /// </summary>
    static internal unsafe void DDBACTrace(sbyte* pszData)
    {
        BACTrace.Write(Marshal.PtrToStringAnsi(new IntPtr(pszData)));
    }

    static internal unsafe void DDBACTraceInFile(sbyte* pszData)
    {
    }

    static internal unsafe void SetSecurityObject(void* pISecurity)
    {
    }

    static internal unsafe void* GetSecurityObject()
    {
        return null;
    }

    /// <summary>
    /// Forwards both arguments to ebo unchanged and returns its result.
    /// </summary>
    static internal unsafe sbyte* strrchr(sbyte* _String, int _Ch)
    {
        return ebo(_String, _Ch);
    }

    /// <summary>
    /// pTan starts null, so FreeTransaction does nothing until a handle is stored in it.
    /// </summary>
    static internal unsafe int InitTransaction(CBACTransaction* transaction)
    {
        transaction->pTan = null;
        return 0;
    }

    /// <summary>
    /// Same release pattern as FreeSyntax, applied to the pTan field.
    /// </summary>
    static internal unsafe void FreeTransaction(CBACTransaction* transaction)
    {
        var address = (uint)transaction->pTan;
        if (address != 0)
        {
            IntPtr handlePtr = new IntPtr(address);
            GCHandle handle = (GCHandle)handlePtr;
            handle.Free();
        }
        transaction->pTan = null;
    }

    static internal unsafe BACTransaction GetTransactionFromPtr(void* p)
    {
        IntPtr handlePtr = new IntPtr(p);
        GCHandle handle = (GCHandle)handlePtr;
        return (BACTransaction)handle.Target;
    }

    /// <summary>
    /// Only clears pTrxList; FreeTransactions frees whatever handle is stored there later.
    /// </summary>
    static internal unsafe int InitTransactions(CBACTransactions* transactions)
    {
        transactions->pTrxList = null;
        return 0;
    }

    static internal unsafe void FreeTransactions(CBACTransactions* transactions)
    {
        var address = (uint)transactions->pTrxList;
        if (address != 0)
        {
            IntPtr handlePtr = new IntPtr(address);
            GCHandle handle = (GCHandle)handlePtr;
            handle.Free();
        }
        transactions->pTrxList = null;
    }

    /// <summary>
    /// Forwards the vector to dfl.
    /// </summary>
    static internal unsafe void DestroyTransactionVector(std.me* vector)
    {
        dfl(vector);
    }

    /// <summary>
    /// Calls eab on each element of the half-open range from _First up to but not including _Last;
    /// equal pointers mean an empty range and no calls.
    /// </summary>
    static internal unsafe void DestroyTransactionRange(ddCOM.mc* _First, ddCOM.mc* _Last, std.mf* _Al)
    {
        if (_First != _Last)
        {
            do
            {
                eab(_First);
                ++_First;
            }
            while (_First != _Last);
        }
    }

    static internal unsafe ddCOM.mc* PushBackTransaction(std.me* vector, ddCOM.mc* item)
    {
        // Construct in place while spare capacity remains; otherwise the reallocating path inserts
        // the item and returns its new slot.
        ddCOM.mc* last = vector->_Mylast;
        if (last != vector->_Myend)
        {
            eac(last, item);
            // _Mylast moves only after eac has filled the slot, and the returned pointer is the
            // slot just filled.
            vector->_Mylast = last + 1;
            return last;
        }
        else
        {
            return dfu(vector, last, item);
        }
    }

    static internal unsafe std.ma* IncrementTransactionIterator(std.ma* iterator)
    {
        // Pointer increment advances by one whole element, not one byte.
        ++iterator->_Ptr;
        return iterator;
    }

    static internal unsafe ddCOM.mc* DereferenceTransactionIterator(std.ma* iterator)
    {
        return iterator->_Ptr;
    }

    /// <summary>
    /// C# pointer subtraction counts elements, not bytes: pointers three elements apart give 3, and
    /// the result is negative when iterator lies before _Right.
    /// </summary>
    static internal unsafe int TransactionIteratorDistance(std.mb* iterator, std.mb* _Right)
    {
        return (int)(iterator->_Ptr - _Right->_Ptr);
    }

    /// <summary>
    /// All three pointers null means an empty vector with zero capacity; the first
    /// PushBackTransaction then finds _Mylast equal to _Myend and takes the dfu path.
    /// </summary>
    static internal unsafe std.me* InitTransactionVector(std.me* vector)
    {
        vector->_Myfirst = null;
        vector->_Mylast = null;
        vector->_Myend = null;
        return vector;
    }

    static internal unsafe void ConstructTransactionItem(std.mf* __unnamed000, ddCOM.mc* _Ptr, ddCOM.mc* value)
    {
        // Fills the slot at _Ptr from value through eac; the allocator argument is not read.
        eac(_Ptr, value);
    }

    static internal unsafe uint CalculateTransactionGrowth(std.me* vector, uint _Newsize)
    {
        // Capacity grows by half again (1.5x), capped at 1073741823 elements; for example capacity
        // 10 with a requested size of 12 gives 15, and a requested size of 20 gives 20.
        var capacity = (uint)(vector->_Myend - vector->_Myfirst);
        uint geometric;
        uint half = capacity >> 1;
        // This check runs before the addition so that capacity + half can never pass the cap or
        // overflow.
        if (capacity > 1073741823u - half)
        {
            return 1073741823u;
        }
        else
        {
            // With capacity 0, half and geometric are both 0, so any requested size of 1 or more
            // is returned as is.
            geometric = half + capacity;
            uint result;
            if (geometric >= _Newsize)
            {
                result = geometric;
            }
            else
            {
                result = _Newsize;
            }
            return result;
        }
    }

    /// <summary>
    /// Only the used slots from _Myfirst to _Mylast are passed to eab; slots up to the end of
    /// capacity are not, and no memory is released here.
    /// </summary>
    static internal unsafe void DestroyTransactionStorage(std.mh* storage)
    {
        ddCOM.mc* current;
        ddCOM.mc* last = storage->_Mylast;
        current = storage->_Myfirst;
        if (current != last)
        {
            do
            {
                eab(current);
                ++current;
            }
            while (current != last);
        }
    }

    static internal unsafe ddCOM.mc* AllocateTransactionItems(std.mf* allocator, uint _Count)
    {
        // 1073741823 is the largest count whose byte size (count * 4) still fits in a uint; larger
        // counts are rejected before the multiplication can overflow.
        if (_Count > 1073741823u)
        {
            cag();
        }

        // Each element takes 4 bytes: 1024 elements give 4096 bytes and go to cay, while 10
        // elements give 40 bytes and go to @new.
        uint size = _Count * 4u;
        void* memory;
        // Blocks of 4096 bytes or more go to a separate allocation path; a zero count gives null
        // and no allocation.
        if (size >= 4096u)
        {
            memory = cay(size);
        }
        else if (size != 0)
        {
            memory = @new(size);
        }
        else
        {
            memory = null;
        }
        return (ddCOM.mc*)memory;
    }

    /// <summary>
    /// Always returns 0; the new TCP/IP transport is held by a GCHandle whose pointer is stored in
    /// pTransport.
    /// </summary>
    static internal unsafe int InitTransportTcpIp(CBACTransportTCPIP* transport)
    {
        IntPtr handle = (IntPtr)GCHandle.Alloc(new BACTransportTCPIP());
        transport->pTransport = handle.ToPointer();
        return 0;
    }

    static internal unsafe void FreeTransportTcpIp(CBACTransportTCPIP* transport)
    {
        // Same release pattern as the other Free routines, applied to pTransport.
        var address = (uint)transport->pTransport;
        if (address != 0)
        {
            IntPtr handlePtr = new IntPtr(address);
            GCHandle handle = (GCHandle)handlePtr;
            handle.Free();
        }
        transport->pTransport = null;
    }

    /// <summary>
    /// The TCP/IP and HTTP overloads read the same pTransport field layout, so both hand back the
    /// stored object through the shared IBACTransport interface; the cast fails if the target does
    /// not implement it.
    /// </summary>
    static internal unsafe DDBAC.Net.IBACTransport GetTransportFromPtr(CBACTransportTCPIP* p)
    {
        IntPtr handlePtr = new IntPtr(p->pTransport);
        GCHandle handle = (GCHandle)handlePtr;
        return (DDBAC.Net.IBACTransport)handle.Target;
    }

    static internal unsafe DDBAC.Net.IBACTransport GetTransportFromPtr(CBACTransportHTTP* p)
    {
        IntPtr handlePtr = new IntPtr(p->pTransport);
        GCHandle handle = (GCHandle)handlePtr;
        return (DDBAC.Net.IBACTransport)handle.Target;
    }

    /// <summary>
    /// Both string overloads reinterpret the pointer as ATL.mm* and pass it to eal.
    /// </summary>
    static internal unsafe void DestroyAtlString(ATL.mk* text)
    {
        eal((ATL.mm*)text);
    }

    static internal unsafe void DestroyAtlString(ATL.ml* text)
    {
        eal((ATL.mm*)text);
    }

    /// <summary>
    /// Mirrors InitTransportTcpIp but stores a BACTransportHttp.
    /// </summary>
    static internal unsafe int InitTransportHttp(CBACTransportHTTP* transport)
    {
        IntPtr handle = (IntPtr)GCHandle.Alloc(new BACTransportHttp());
        transport->pTransport = handle.ToPointer();
        return 0;
    }

    static internal unsafe void FreeTransportHttp(CBACTransportHTTP* transport)
    {
        var address = (uint)transport->pTransport;
        if (address != 0)
        {
            IntPtr handlePtr = new IntPtr(address);
            GCHandle handle = (GCHandle)handlePtr;
            handle.Free();
        }
        transport->pTransport = null;
    }

    /// <summary>
    /// Unlike the RDH, ICC and DDV inits, this one creates a security object at once:
    /// Manager.Create gets "Pin", three empty strings and null, and the result is pinned by a
    /// GCHandle.
    /// </summary>
    static internal unsafe int InitSecurityTan(CBACSecurityTAN* security)
    {
        string empty = "";
        IntPtr handle = (IntPtr)GCHandle.Alloc(DDBAC.Net.Security.Manager.Create("Pin", empty, empty, empty, null));
        security->pISecurity = handle.ToPointer();
        return 0;
    }

    static internal unsafe void FreeSecurityTan(CBACSecurityTAN* security)
    {
        // The handle is freed here even when SetSecurityTan stored it; the pointer must therefore
        // be a GCHandle, not a raw object address.
        var address = (uint)security->pISecurity;
        if (address != 0)
        {
            IntPtr handlePtr = new IntPtr(address);
            GCHandle handle = (GCHandle)handlePtr;
            handle.Free();
        }
        security->pISecurity = null;
    }

    /// <summary>
    /// pISecurity must hold a live GCHandle, whether it came from InitSecurityTan or from
    /// SetSecurityTan.
    /// </summary>
    static internal unsafe DDBAC.Net.IBACSecurity GetSecurityTANFromPtr(CBACSecurityTAN* p)
    {
        IntPtr handlePtr = new IntPtr(p->pISecurity);
        GCHandle handle = (GCHandle)handlePtr;
        return (DDBAC.Net.IBACSecurity)handle.Target;
    }

    static internal unsafe void SetSecurityTan(CBACSecurityTAN* security, void* pSecurity)
    {
        // The caller's pointer is stored unchanged and is later treated as a GCHandle by
        // GetSecurityTANFromPtr and FreeSecurityTan.
        security->pISecurity = pSecurity;
    }

    static internal unsafe int InitSecurityRdh(CBACSecurityRDH* security)
    {
        // pISecurity stays null until SetSecurityRdh stores a handle, so FreeSecurityRdh on a
        // fresh struct does nothing.
        security->pISecurity = null;
        return 0;
    }

    static internal unsafe DDBAC.Net.IBACSecurity GetSecurityRDHFromPtr(CBACSecurityRDH* p)
    {
        IntPtr handlePtr = new IntPtr(p->pISecurity);
        GCHandle handle = (GCHandle)handlePtr;
        return (DDBAC.Net.IBACSecurity)handle.Target;
    }

    static internal unsafe void FreeSecurityRdh(CBACSecurityRDH* security)
    {
        // The security object is disposed before its handle is freed, because the handle is the
        // only way to reach the object.
        if (security->pISecurity != null)
        {
            // The as cast gives null for objects that do not implement IDisposable; those are
            // released only by freeing the handle.
            IDisposable disposable = GetSecurityRDHFromPtr(security) as IDisposable;
            if (disposable != null)
            {
                disposable.Dispose();
            }
            IntPtr handlePtr = new IntPtr(security->pISecurity);
            GCHandle handle = (GCHandle)handlePtr;
            handle.Free();
        }
        // The field is cleared even when it was already null, so repeated calls end in the same
        // state.
        security->pISecurity = null;
    }

    static internal unsafe void SetSecurityRdh(CBACSecurityRDH* security, void* pSecurity)
    {
        security->pISecurity = pSecurity;
    }

    static internal unsafe int InitSecurityIcc(CBACSecurityICC* security)
    {
        // Both the card I/O pointer and the security pointer start null; SetSecurityIcc later
        // fills only pISecurity.
        security->pICardIO = null;
        security->pISecurity = null;
        return 0;
    }

    static internal unsafe DDBAC.Net.IBACSecurity GetSecurityICCFromPtr(CBACSecurityICC* p)
    {
        IntPtr handlePtr = new IntPtr(p->pISecurity);
        GCHandle handle = (GCHandle)handlePtr;
        return (DDBAC.Net.IBACSecurity)handle.Target;
    }

    static internal unsafe void SetSecurityIcc(CBACSecurityICC* security, void* pSecurity)
    {
        // The pointer is stored as is and later read as a GCHandle by GetSecurityICCFromPtr.
        security->pISecurity = pSecurity;
    }

    /// <summary>
    /// A null value removes an existing child and returns null; any other value creates the child
    /// when it is missing and sets its text. sTag is used as an XPath expression.
    /// </summary>
    static internal XmlElement SetChildText(XmlNode oNode, string sTag, string sValue)
    {
        // The first match is cast to XmlElement, so an XPath that selects an attribute, such as
        // "@id", makes the cast throw InvalidCastException.
        XmlElement el = (XmlElement)oNode.SelectSingleNode(sTag);
        if (el == null && sValue != null)
        {
            // The whole sTag string becomes the element name; a plain name such as "Name" works,
            // but a path such as "a/b" makes CreateElement throw XmlException.
            el = oNode.OwnerDocument.CreateElement(sTag);
            oNode.AppendChild(el);
        }

        if (sValue == null)
        {
            if (el != null)
            {
                oNode.RemoveChild(el);
            }
        }
        else
        {
            // An empty string keeps the element and empties its text; only null removes it.
            el.InnerText = sValue;
        }

        return el;
    }

    static internal unsafe DDBAC.Net.CardTerminal.IBACCardTerminal GetCardTerminalFromPtr(CBACCardTerminal* p)
    {
        IntPtr handlePtr = new IntPtr(p->pCt);
        GCHandle handle = (GCHandle)handlePtr;
        return (DDBAC.Net.CardTerminal.IBACCardTerminal)handle.Target;
    }

    static internal unsafe DDBAC.Net.CardTerminal.IBACCardTerminal GetCardTerminal(IBACCardTerminal* piCardTerminal)
    {
        // A null interface pointer gives null instead of reaching the GCHandle conversion, which
        // would throw on zero.
        if (piCardTerminal == null)
        {
            return null;
        }

        // The interface pointer is reinterpreted as CBACCardTerminal*, so it must point at such a
        // struct whose pCt holds a live handle.
        return GetCardTerminalFromPtr((CBACCardTerminal*)piCardTerminal);
    }

    static internal unsafe int InitCardTerminal(CBACCardTerminal* terminal)
    {
        // pCt starts null, so FreeCardTerminal skips both the close and the free until a handle is
        // stored.
        terminal->pCt = null;
        return 0;
    }

    static internal unsafe void FreeCardTerminal(CBACCardTerminal* terminal)
    {
        if (terminal->pCt != null)
        {
            // The handle is freed in finally so a failure while closing the terminal still
            // releases it and clears pCt.
            try
            {
                var cardTerminal = GetCardTerminalFromPtr(terminal);
                // CloseCT runs only for an open terminal; an exception from IsOpen or CloseCT
                // still propagates after the finally block has run.
                if (cardTerminal.IsOpen())
                {
                    cardTerminal.CloseCT();
                }
            }
            finally
            {
                IntPtr handlePtr = new IntPtr(terminal->pCt);
                GCHandle handle = (GCHandle)handlePtr;
                handle.Free();
                terminal->pCt = null;
            }
        }
    }

    static internal unsafe int InitCardTerminalManager(CBACCardTerminalManager* manager)
    {
        return 0;
    }

    static internal unsafe void FreeCardTerminalManager(CBACCardTerminalManager* manager)
    {
    }

    static internal unsafe int InitGKReader(CGKReader* reader)
    {
        // Always returns 0; the new GKReader is held by a GCHandle whose pointer is stored in
        // pGKReader.
        IntPtr handle = (IntPtr)GCHandle.Alloc(new GKReader());
        reader->pGKReader = handle.ToPointer();
        return 0;
    }

    static internal unsafe void FreeGKReader(CGKReader* reader)
    {
        var address = (uint)reader->pGKReader;
        if (address != 0)
        {
            IntPtr handlePtr = new IntPtr(address);
            GCHandle handle = (GCHandle)handlePtr;
            handle.Free();
        }
        reader->pGKReader = null;
    }

    /// <summary>
    /// p must be the handle pointer stored by InitGKReader; a zero pointer makes the conversion
    /// throw.
    /// </summary>
    static internal unsafe GKReader GetGKReaderFromPtr(void* p)
    {
        IntPtr handlePtr = new IntPtr(p);
        GCHandle handle = (GCHandle)handlePtr;
        return (GKReader)handle.Target;
    }

    static internal unsafe int InitGKTransaction(CGKTransaction* transaction)
    {
        // pGKTransaction stays null until a handle is stored, and FreeGKTransaction skips a null
        // field.
        transaction->pGKTransaction = null;
        return 0;
    }

    static internal unsafe void FreeGKTransaction(CGKTransaction* transaction)
    {
        var address = (uint)transaction->pGKTransaction;
        if (address != 0)
        {
            IntPtr handlePtr = new IntPtr(address);
            GCHandle handle = (GCHandle)handlePtr;
            handle.Free();
        }
        transaction->pGKTransaction = null;
    }

    static internal unsafe GKTransaction GetGKTransactionFromPtr(void* p)
    {
        IntPtr handlePtr = new IntPtr(p);
        GCHandle handle = (GCHandle)handlePtr;
        return (GKTransaction)handle.Target;
    }

    static internal unsafe int InitGKTransactions(CGKTransactions* transactions)
    {
        // Only clears the field; FreeGKTransactions later frees any handle stored there.
        transactions->pGKTransaction = null;
        return 0;
    }

    static internal unsafe void FreeGKTransactions(CGKTransactions* transactions)
    {
        var address = (uint)transactions->pGKTransaction;
        if (address != 0)
        {
            IntPtr handlePtr = new IntPtr(address);
            GCHandle handle = (GCHandle)handlePtr;
            handle.Free();
        }
        transactions->pGKTransaction = null;
    }

    static internal unsafe void DestroyGKTransactionVector(std.mw* vector)
    {
        // Forwards the vector to dmg.
        dmg(vector);
    }

    /// <summary>
    /// Calls eba on each element from _First up to but not including _Last; equal pointers mean no
    /// calls.
    /// </summary>
    static internal unsafe void DestroyGKTransactionRange(ddCOM.mu* _First, ddCOM.mu* _Last, std.my* _Al)
    {
        if (_First != _Last)
        {
            do
            {
                eba(_First);
                ++_First;
            }
            while (_First != _Last);
        }
    }

    static internal unsafe ddCOM.mu* PushBackGKTransaction(std.mw* vector, ddCOM.mu* item)
    {
        // Same two paths as PushBackTransaction: ebb fills spare capacity in place, otherwise dmo
        // handles the full vector and returns the new slot.
        ddCOM.mu* last = vector->_Mylast;
        if (last != vector->_Myend)
        {
            ebb(last, item);
            vector->_Mylast = last + 1;
            return last;
        }
        else
        {
            return dmo(vector, last, item);
        }
    }

    static internal unsafe std.mt* IncrementGKTransactionIterator(std.mt* iterator)
    {
        ++iterator->_Ptr;
        return iterator;
    }

    static internal unsafe ddCOM.mu* DereferenceGKTransactionIterator(std.mt* iterator)
    {
        return iterator->_Ptr;
    }

    static internal unsafe int GKTransactionIteratorDistance(std.mx* iterator, std.mx* _Right)
    {
        // Counts elements between the two iterators, negative when iterator is before _Right.
        return (int)(iterator->_Ptr - _Right->_Ptr);
    }

    static internal unsafe std.mw* InitGKTransactionVector(std.mw* vector)
    {
        // An all-null vector has zero capacity, so the first push goes through dmo.
        vector->_Myfirst = null;
        vector->_Mylast = null;
        vector->_Myend = null;
        return vector;
    }

    static internal unsafe uint CalculateGKTransactionGrowth(std.mw* vector, uint _Newsize)
    {
        // Same 1.5x growth with the 1073741823-element cap as CalculateTransactionGrowth; capacity
        // 10 gives 15 unless a larger size is requested.
        var capacity = (uint)(vector->_Myend - vector->_Myfirst);
        uint geometric;
        uint half = capacity >> 1;
        if (capacity > 1073741823u - half)
        {
            return 1073741823u;
        }
        else
        {
            // With capacity 0 the geometric value is 0, so the requested size is returned;
            // capacity 20 and a request of 25 give 30.
            geometric = half + capacity;
            uint result;
            if (geometric >= _Newsize)
            {
                result = geometric;
            }
            else
            {
                result = _Newsize;
            }
            return result;
        }
    }

    static internal unsafe void ConstructGKTransactionItem(std.my* __unnamed000, ddCOM.mu* _Ptr, ddCOM.mu* value)
    {
        // Fills the slot at _Ptr from value through ebb; the allocator argument is not read.
        ebb(_Ptr, value);
    }

    static internal unsafe void DestroyGKTransactionStorage(std.na* storage)
    {
        ddCOM.mu* current;
        ddCOM.mu* last = storage->_Mylast;
        // Only used slots from _Myfirst to _Mylast are passed to eba; no memory is released here.
        current = storage->_Myfirst;
        if (current != last)
        {
            do
            {
                eba(current);
                ++current;
            }
            while (current != last);
        }
    }

    static internal unsafe ddCOM.mu* AllocateGKTransactionItems(std.my* allocator, uint _Count)
    {
        // Same limit as AllocateTransactionItems: count * 4 must fit in a uint.
        if (_Count > 1073741823u)
        {
            cag();
        }

        // 1024 elements give 4096 bytes and take the cay path; 3 elements give 12 bytes and take
        // @new; 0 gives null.
        uint size = _Count * 4u;
        void* memory;
        if (size >= 4096u)
        {
            memory = cay(size);
        }
        else if (size != 0)
        {
            memory = @new(size);
        }
        else
        {
            memory = null;
        }
        return (ddCOM.mu*)memory;
    }

    static internal unsafe int InitSecurityDdv(CBACSecurityDDV* security)
    {
        // Both pointers start null; GetSecurityDDVFromPtr needs a handle to be stored in
        // pISecurity first.
        security->pICardIO = null;
        security->pISecurity = null;
        return 0;
    }

    static internal unsafe DDBAC.Net.IBACSecurity GetSecurityDDVFromPtr(CBACSecurityDDV* p)
    {
        IntPtr handlePtr = new IntPtr(p->pISecurity);
        GCHandle handle = (GCHandle)handlePtr;
        return (DDBAC.Net.IBACSecurity)handle.Target;
    }

    /// <summary>
    /// Behaves the same as SetChildText: null removes the child, any other value creates it if
    /// missing and sets its text.
    /// </summary>
    static internal XmlElement SetChildTextSC(XmlNode oNode, string sTag, string sValue)
    {
        XmlElement el = (XmlElement)oNode.SelectSingleNode(sTag);
        if (el == null && sValue != null)
        {
            el = oNode.OwnerDocument.CreateElement(sTag);
            oNode.AppendChild(el);
        }

        if (sValue == null)
        {
            if (el != null)
            {
                oNode.RemoveChild(el);
            }
        }
        else
        {
            el.InnerText = sValue;
        }

        return el;
    }

    /// <summary>
    /// pCt must hold a live GCHandle whose target implements IBACCardTerminal.
    /// </summary>
    static internal unsafe DDBAC.Net.CardTerminal.IBACCardTerminal GetCardTerminalSCFromPtr(CBACCardTerminalSC* p)
    {
        IntPtr handlePtr = new IntPtr(p->pCt);
        GCHandle handle = (GCHandle)handlePtr;
        return (DDBAC.Net.CardTerminal.IBACCardTerminal)handle.Target;
    }

    static internal unsafe int InitCardTerminalSC(CBACCardTerminalSC* terminal)
    {
        // pCt starts null, so FreeCardTerminalSC does nothing until a handle is stored.
        terminal->pCt = null;
        return 0;
    }

    static internal unsafe void FreeCardTerminalSC(CBACCardTerminalSC* terminal)
    {
        if (terminal->pCt != null)
        {
            // The handle is freed in finally so a failure while closing the terminal still
            // releases it and clears pCt.
            try
            {
                var cardTerminal = GetCardTerminalSCFromPtr(terminal);
                // Same close-then-free order as FreeCardTerminal, applied to the SC struct.
                if (cardTerminal.IsOpen())
                {
                    cardTerminal.CloseCT();
                }
            }
            finally
            {
                IntPtr handlePtr = new IntPtr(terminal->pCt);
                GCHandle handle = (GCHandle)handlePtr;
                handle.Free();
                terminal->pCt = null;
            }
        }
    }

    [System.Security.SecurityCritical]
    [System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
    [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.Assert, UnmanagedCode = true)]
    static internal unsafe int TerminateOnCppException(_EXCEPTION_POINTERS* pExPtrs)
    {
        // The OS record is reinterpreted so its exception code can be compared with
        // CppExceptionCode.
        EHExceptionRecord* record = (EHExceptionRecord*)pExPtrs->ExceptionRecord;
        // Only C++ exceptions lead to termination; the filter returns 0 for every other code so
        // that normal search continues.
        if (record->ExceptionCode != CppExceptionCode)
        {
            return 0;
        }

        *__current_exception() = record;
        *__current_exception_context() = pExPtrs->ContextRecord;
        // The record and context are published as the current exception before terminate() is
        // called.
        terminate();
        return 0;
    }

    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    static internal unsafe System.ValueType GetLockHandle()
    {
        // Returns the handle boxed as a ValueType when byw is set, and null otherwise, so callers
        // must unbox it and check for null.
        if (byw != null)
        {
            IntPtr handlePtr = new IntPtr(byw);
            return GCHandle.FromIntPtr(handlePtr);
        }
        else
        {
            return null;
        }
    }

    [System.Security.SecurityCritical]
    [System.Diagnostics.DebuggerStepThrough]
    static internal unsafe void SetLockObject(object value)
    {
        // byw is cleared before the new value is passed to don.
        byw = null;
        don(value);
    }

    [System.Security.SecurityCritical]
    [System.Diagnostics.DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    static internal bool IsLockInitialized()
    {
        // The lock counts as initialized exactly when doo() gives a non-null object; EnterLock and
        // ExitLock use that same object as the monitor.
        return
            (doo() != null);
    }

    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    static internal void AddLockReference()
    {
        // The first reference creates the lock object and resets the count, so the count starts at
        // 1.
        if (!IsLockInitialized())
        {
            SetLockObject(new object());
            byx = 0;
        }
        // Later calls only increment, so three calls leave byx at 3.
        ++byx;
    }

    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    static internal void RemoveLockReference()
    {
        // After three AddLockReference calls, the third removal brings byx to 0 and calls dop.
        --byx;
        // The lock object is released when the last reference is removed.
        if (byx == 0)
        {
            dop();
        }
    }

    [System.Security.SecurityCritical]
    [System.Diagnostics.DebuggerStepThrough]
    static internal void EnterLock()
    {
        // Monitor.Enter throws ArgumentNullException on null, so this must run only after the lock
        // object exists; TryEnterLock checks that first.
        System.Threading.Monitor.Enter(doo());
    }

    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    static internal void ExitLock()
    {
        System.Threading.Monitor.Exit(doo());
    }

    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    static internal bool TryEnterLock()
    {
        bool returnValue = false;
        if (IsLockInitialized())
        {
            EnterLock();
            returnValue = true;
        }
        // False means the monitor was not entered, and the caller must not exit it.
        return returnValue;
    }

    [System.Security.SecurityCritical]
    [System.Diagnostics.DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    static internal bool TryExitLock()
    {
        bool returnValue = false;
        if (IsLockInitialized())
        {
            ExitLock();
            returnValue = true;
        }
        // Mirrors TryEnterLock; a false result means nothing was exited.
        return returnValue;
    }

    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    static internal bool InitializeLock()
    {
        // Each call adds one reference, so each call must be balanced by a TerminateLock for the
        // lock to be released.
        AddLockReference();
        return IsLockInitialized();
    }

    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    static internal void TerminateLock()
    {
        // Drops one reference; the lock goes away only when the count reaches zero.
        RemoveLockReference();
    }

    [System.Security.SecurityCritical]
    static internal unsafe int _atexit_helper(delegate*<void> func, uint* __pexit_list_size, delegate*<void>** __ponexitend_e, delegate*<void>** __ponexitbegin_e)
    {
        bool registered = false;
        if (func == null)
        {
            // A null function is rejected before the lock is touched.
            return -1;
        }

        // Registration happens only when the exit-list lock exists; without it the function
        // reports failure (-1) and leaves the list untouched.
        if (TryEnterLock())
        {
            try
            {
                // Both list ends are stored encoded and must be decoded before use and encoded
                // again before they are written back.
                var begin = (delegate*<void>*)DecodePointer(*__ponexitbegin_e);
                var end = (delegate*<void>*)DecodePointer(*__ponexitend_e);
                // The difference is in bytes, so five registered entries give 20 bytes and a used
                // count of 5 after the shift.
                int usedBytes = (int)((nint)end - (nint)begin);
                // The list is full once the used slot count (bytes / 4) reaches size minus one, so
                // growth happens before the last free slot is taken.
                if (*__pexit_list_size - 1 < (uint)(usedBytes >> 2))
                {
                    try
                    {
                        // With a list size of 32, a call that finds 31 entries appends without
                        // growing; the next call, finding 32, grows first.
                        uint currentBytes = *__pexit_list_size * 4;
                        uint increment;
                        // Grow by doubling while the list is under 2048 bytes, then by a fixed
                        // 2048 bytes; for example 32 entries (128 bytes) become 256 bytes, and 600
                        // entries (2400 bytes) become 4448 bytes.
                        if (currentBytes < 2048u)
                        {
                            increment = currentBytes;
                        }
                        else
                        {
                            increment = 2048u;
                        }
                        IntPtr newSize = new IntPtr((int)(currentBytes + increment));
                        IntPtr oldBlock = new IntPtr(begin);
                        // ReAllocHGlobal may move the block and throws OutOfMemoryException on
                        // failure, which the inner catch handles.
                        IntPtr newBlock = Marshal.ReAllocHGlobal(oldBlock, newSize);
                        // end is rebuilt from the saved byte offset before begin is replaced,
                        // since the old pointers may no longer be valid.
                        end = (delegate*<void>*)((byte*)newBlock.ToPointer() + usedBytes);
                        begin = (delegate*<void>*)newBlock.ToPointer();
                        uint entries = *__pexit_list_size;
                        uint growth;
                        // The entry count grows by the same rule in slots, at most 512 at a time,
                        // so it stays in step with the byte growth above: 32 entries become 64,
                        // 600 become 1112.
                        if (512u < entries)
                        {
                            growth = 512u;
                        }
                        else
                        {
                            growth = entries;
                        }
                        *__pexit_list_size = entries + growth;
                    }
                    catch (OutOfMemoryException)
                    {
                        // If the large reallocation fails, fall back to a minimal growth of 8
                        // bytes (two slots) beyond the current size before giving up.
                        IntPtr newSize = new IntPtr((int)(*__pexit_list_size * 4 + 8));
                        IntPtr oldBlock = new IntPtr(begin);
                        IntPtr newBlock = Marshal.ReAllocHGlobal(oldBlock, newSize);
                        // The end pointer is rebuilt from its old offset because the reallocated
                        // block may have moved.
                        end = (delegate*<void>*)((byte*)newBlock.ToPointer() + ((byte*)end - (byte*)begin));
                        begin = (delegate*<void>*)newBlock.ToPointer();
                        *__pexit_list_size += 2;
                    }
                }
                *end = func;
                // The function takes the first free slot and end moves past it by one slot.
                ++end;
                // registered is set before the encoded pointers are written back, so a success
                // result always comes with updated list ends.
                registered = true;
                *__ponexitbegin_e = (delegate*<void>*)EncodePointer(begin);
                *__ponexitend_e = (delegate*<void>*)EncodePointer(end);
            }
            catch (OutOfMemoryException)
            {
            }
            finally
            {
                // The exit-list lock is released on every path, including a caught
                // OutOfMemoryException.
                TryExitLock();
            }

            // An OutOfMemoryException in the outer block leaves registered false, so the caller
            // gets -1 while the lock is still released in finally.
            if (registered)
            {
                // 0 means the function was stored; every other path returns -1.
                return 0;
            }
        }
        return -1;
    }

    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    static internal unsafe int _initatexit_m()
    {
        // Returns 1 only when the lock was initialized and the list was created; otherwise 0 and
        // no memory is allocated.
        int result = 0;
        if (InitializeLock())
        {
            // 128 bytes hold 32 function-pointer slots of 4 bytes each, matching the initial list
            // size set below.
            IntPtr block = Marshal.AllocHGlobal(128);
            byu = (delegate*<void>*)EncodePointer(block.ToPointer());
            // Begin and end hold the same encoded pointer, which marks an empty list with zero
            // used entries.
            byy = byu;
            byv = 32u;
            result = 1;
        }
        return result;
    }

    [System.Security.SecurityCritical]
    [System.Diagnostics.DebuggerStepThrough]
    static internal unsafe int _initatexit_app_domain()
    {
        if (InitializeLock())
        {
            // 128 bytes hold 32 function-pointer slots of 4 bytes each, matching the initial list
            // size set below.
            IntPtr block = Marshal.AllocHGlobal(128);
            // Same layout as _initatexit_m, stored in the app-domain list variables.
            __onexitbegin_app_domain = (delegate*<void>*)EncodePointer(block.ToPointer());
            __onexitend_app_domain = __onexitbegin_app_domain;
            __exit_list_size_app_domain = 32u;
        }
        // Unlike _initatexit_m, this reports success even when the lock could not be initialized.
        return 1;
    }

    static internal void ThrowNestedModuleLoadException(System.Exception innerException, System.Exception nestedException)
    {
        // Always throws; both exceptions are kept so neither the first nor the later failure is
        // lost.
        throw new b.ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
    }

    static internal void ThrowModuleLoadException(string errorMessage)
    {
        // Always throws; these helpers never return normally.
        throw new b.ModuleLoadException(errorMessage);
    }

    static internal void ThrowModuleLoadException(string errorMessage, System.Exception innerException)
    {
        throw new b.ModuleLoadException(errorMessage, innerException);
    }

    static internal void RegisterModuleUninitializer(EventHandler handler)
    {
        // Adds the handler to _ModuleUninitializer so it runs when the module is uninitialized.
        b.ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
    }

    [System.Security.SecuritySafeCritical]
    static internal unsafe Guid ToGuid(_GUID* guid)
    {
        // Copies the native GUID field by field into System.Guid, keeping the byte order of Data4.
        var result = new Guid(
            (uint)guid->Data1,
            (ushort)guid->Data2,
            (ushort)guid->Data3,
            guid->Data4[0],
            guid->Data4[1],
            guid->Data4[2],
            guid->Data4[3],
            guid->Data4[4],
            guid->Data4[5],
            guid->Data4[6],
            guid->Data4[7]);
        return result;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    static internal bool __scrt_is_safe_for_managed_code()
    {
        // Managed code must not run while the native DllMain handles process attach or detach.
        uint reason = __scrt_native_dllmain_reason;
        // Any reason value other than 0 or 1 counts as safe for managed code.
        switch (reason)
        {
        case DllProcessDetach:
        case DllProcessAttach:
        {
            return false;
        }
        }
        return true;
    }

    [System.Security.SecuritySafeCritical]
    static internal unsafe int DefaultDomainCallback(void* cookie)
    {
        // The call is meant to fail when the callback runs in an unloaded domain; the value itself
        // has no meaning.
        GC.KeepAlive(Int32.MaxValue);
        return 0;
    }

    [System.Security.SecuritySafeCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    static internal bool NeedsManagedInitialization()
    {
        // Managed initialization is needed when either startup flag shows uninitialized work that
        // is not done yet.
        return (dpg() && !bzf) || (dph() && !bzm && __scrt_current_native_startup_state == __scrt_native_startup_state.uninitialized);
    }
}
