/*
 * Connects native COM-style objects to managed DDBAC.Net objects, and supplies element and storage
 * helpers for several vectors whose elements are 4 bytes each. Each native object keeps one 32-bit
 * slot at a fixed offset for a GCHandle. An AfterConstruction routine zeroes or fills that slot, a
 * GetXFromPtr routine turns it back into the managed object (creating the object on first use for
 * some types), and a BeforeDestruction routine frees the handle and zeroes the slot. The vector
 * helpers read first and last addresses at offsets 0 and 4, and the end of storage at 8, and hand
 * per-element construction and destruction to external routines. The stream routines return a
 * fixed failure code, and appendBankDataItem keeps one named XML child in step with a string
 * value.
 */
using System;
using DDBAC.Net;

internal partial class Module1
{
    /// <summary>
    /// Appends value to an ik vector. Offset 4 holds the last (one-past-end) address and offset 8
    /// the end of storage. When they differ there is room, so duk builds the element in place at
    /// the last address, the last address moves forward 4 bytes, and the new element's address is
    /// returned. When they are equal the vector is full, and the call is handed to cnp together
    /// with the current last address.
    /// </summary>
    internal static unsafe ddCOM.ik* IkVectorEmplaceBack(std.im* pVector, ddCOM.ik* value)
    {
        ddCOM.ik** ptr = (ddCOM.ik**)((nint)pVector + 4);
        uint num = (uint)(*(int*)ptr);
        if ((int)num != *(int*)((nint)pVector + 8))
        {
            ddCOM.ik** num2 = ptr;
            duk((ddCOM.ik*)(*(int*)num2), value);
            // This is the slot duk just filled. The header moves past it, but this old address is
            // what the caller gets back.
            int position = *(int*)num2;
            *(int*)num2 = position + 4;
            return (ddCOM.ik*)position;
        }
        return cnp(pVector, num, value);
    }

    /// <summary>
    /// The iterator is a raw 32-bit address. Adding 4 steps it to the next element, and the same
    /// iterator is returned, as a prefix increment would do.
    /// </summary>
    internal static unsafe std.ij* IkIteratorIncrement(std.ij* pIterator)
    {
        *(int*)pIterator += 4;
        return pIterator;
    }

    /// <summary>
    /// Returns the element address held in the iterator, without any bounds check.
    /// </summary>
    internal static unsafe ddCOM.ik* IkIteratorDereference(std.ij* pIterator)
    {
        return (ddCOM.ik*)(*(int*)pIterator);
    }

    /// <summary>
    /// Divides the byte distance by the 4-byte element size using an arithmetic shift, so the sign
    /// is kept. For example, 0x1010 minus 0x1000 is 16 bytes, giving 4, and the reverse order gives
    /// -4.
    /// </summary>
    internal static unsafe int IkIteratorDifference(std.io* pIterator, std.io* _Right)
    {
        return (*(int*)pIterator - *(int*)_Right) >> 2;
    }

    /// <summary>
    /// Picks a new capacity for an ik vector. The current capacity is (end of storage minus first)
    /// / 4, and the proposal grows it by half. For capacity 10 the proposal is 15, so a request of
    /// 12 gets 15 and a request of 20 gets 20.
    /// </summary>
    internal static unsafe uint IkVectorCalculateGrowth(std.im* _This, uint _Newsize)
    {
        int num = *(int*)((nint)_This + 8) - *(int*)_This >> 2;
        int num2 = (int)((uint)num >> 1);
        uint num3 = (uint)num;
        int num4 = (int)(1073741823u - num3);
        // 1073741823 is the largest element count whose byte size, count * 4, still fits in a
        // 32-bit uint. If capacity + half would pass it, the cap is returned instead of an
        // overflowed sum.
        if (num2 > num4)
        {
            return 1073741823u;
        }
        int num5 = (int)(num3 + num2);
        // The geometric size wins unless the caller needs more, so growth is never smaller than
        // the requested size.
        uint num6 = (((uint)num5 >= _Newsize) ? ((uint)num5) : _Newsize);
        return num6;
    }

    /// <summary>
    /// Builds one element at _Ptr from value by calling duk, the same routine IkVectorEmplaceBack
    /// uses.
    /// </summary>
    internal static unsafe void IkAllocatorConstruct(std.ip* allocator, ddCOM.ik* _Ptr, ddCOM.ik* value)
    {
        duk(_Ptr, value);
    }

    /// <summary>
    /// Calls duj on every 4-byte slot from the address at offset 0 up to the one at offset 4. The
    /// storage itself is left in place.
    /// </summary>
    internal static unsafe void IkBufferDestroyElements(std.ir* pBuffer)
    {
        ddCOM.ik* ptr = (ddCOM.ik*)(*(int*)((nint)pBuffer + 4));
        void* ptr2 = (void*)(*(int*)pBuffer);
        ddCOM.ik* ptr3 = (ddCOM.ik*)ptr2;
        // The guard is needed because the do-while below would otherwise run once on an empty
        // range.
        if ((nint)ptr2 != (nint)ptr)
        {
            do
            {
                duj(ptr3);
                ddCOM.ik* ptr4 = (ddCOM.ik*)((nint)ptr3 + 4);
                ptr3 = ptr4;
            }
            while ((nint)ptr3 != (nint)ptr);
        }
    }

    /// <summary>
    /// Gets raw storage for _Count ik elements.
    /// </summary>
    internal static unsafe ddCOM.ik* IkAllocatorAllocate(std.ip* allocator, uint _Count)
    {
        // Any larger count would overflow _Count * 4 in uint arithmetic, so such counts are passed
        // to cag first.
        if (_Count > 1073741823)
        {
            cag();
        }
        uint num = _Count * 4;
        // Blocks of 4096 bytes or more come from cay and smaller nonzero blocks from @new. A count
        // of 0 gives null without calling either.
        void* block = (num >= 4096) ? cay(num) : ((num == 0) ? null : @new(num));
        return (ddCOM.ik*)block;
    }

    /// <summary>
    /// Returns the BACContact tied to a native customer, whose GCHandle value lives at offset 12.
    /// </summary>
    internal static unsafe DDBAC.Net.BACContact GetCustomerFromPtr(CBACCustomer* p)
    {
        // The contact is created lazily on the first lookup, so a slot that AfterConstruction left
        // at zero is filled here.
        if (*(int*)((nint)p + 12) == 0)
        {
            string text = "";
            DDBAC.Net.BACContact val = new DDBAC.Net.BACContact("280", text, text);
            // A normal GCHandle keeps the contact alive until CustomerBeforeDestruction frees it.
            // The handle value is stored as a 32-bit int.
            IntPtr intPtr = (IntPtr)System.Runtime.InteropServices.GCHandle.Alloc((object)val);
            *(int*)((nint)p + 12) = (int)intPtr.ToPointer();
        }
        // Rebuilds the GCHandle from the stored value and returns its target.
        IntPtr intPtr2 = new IntPtr(*(int*)((nint)p + 12));
        System.Runtime.InteropServices.GCHandle gCHandle = (System.Runtime.InteropServices.GCHandle)intPtr2;
        return (DDBAC.Net.BACContact)gCHandle.Target;
    }

    internal static unsafe int CustomerAfterConstruction(CBACCustomer* pCustomer)
    {
        // InitDialogDataProvider runs before the slot is cleared. Clearing the slot makes the
        // first GetCustomerFromPtr call create the contact.
        InitDialogDataProvider();
        *(int*)((nint)pCustomer + 12) = 0;
        return 0;
    }

    internal static unsafe void CustomerBeforeDestruction(CBACCustomer* pCustomer)
    {
        // If no contact was ever created there is nothing to update or free, so UpdateIfChanged
        // runs only for contacts that exist.
        if (*(int*)((nint)pCustomer + 12) == 0)
        {
            return;
        }
        try
        {
            // The contact is fetched while its handle is still valid. The finally block then frees
            // the handle even if UpdateIfChanged throws, and zeroes the slot so a second call
            // returns early.
            BACContact customerFromPtr = GetCustomerFromPtr(pCustomer);
            customerFromPtr.UpdateIfChanged();
        }
        finally
        {
            int* handleSlot = (int*)((nint)pCustomer + 12);
            IntPtr intPtr = new IntPtr(*handleSlot);
            System.Runtime.InteropServices.GCHandle gCHandle = (System.Runtime.InteropServices.GCHandle)intPtr;
            gCHandle.Free();
            *handleSlot = 0;
        }
    }

    /// <summary>
    /// A null interface yields null. Otherwise the interface pointer is reinterpreted as the
    /// customer object with no offset adjustment, and the contact is created on demand.
    /// </summary>
    internal static unsafe BACContact GetContact(IBACCustomer* piCustomer)
    {
        if (piCustomer == null)
        {
            return null;
        }
        return GetCustomerFromPtr((CBACCustomer*)piCustomer);
    }

    /// <summary>
    /// Runs duw on each element from first to last, then sets last equal to first. The vector ends
    /// up empty but keeps its storage.
    /// </summary>
    internal static unsafe void IzVectorClear(std.jb* pVector)
    {
        uint first = (uint)(*(int*)pVector);
        uint last = (uint)(*(int*)((nint)pVector + 4));
        if (first != last)
        {
            ddCOM.iz* current = (ddCOM.iz*)first;
            ddCOM.iz* end = (ddCOM.iz*)last;
            while ((nint)current != (nint)end)
            {
                duw(current);
                current = (ddCOM.iz*)((nint)current + 4);
            }
            *(int*)((nint)pVector + 4) = *(int*)pVector;
        }
    }

    /// <summary>
    /// Tearing down the whole iz vector is left entirely to cpg.
    /// </summary>
    internal static unsafe void IzVectorDestroy(std.jb* pVector)
    {
        cpg(pVector);
    }

    /// <summary>
    /// Calls duw on each 4-byte slot in [_First, _Last). An empty range does nothing.
    /// </summary>
    internal static unsafe void IzDestroyRange(ddCOM.iz* _First, ddCOM.iz* _Last, std.jd* _Al)
    {
        while ((nint)_First != (nint)_Last)
        {
            duw(_First);
            _First = (ddCOM.iz*)((nint)_First + 4);
        }
    }

    /// <summary>
    /// Same steps as IkVectorEmplaceBack, using dux for in-place construction and cpo when offset 4
    /// equals the end of storage at offset 8.
    /// </summary>
    internal static unsafe ddCOM.iz* IzVectorEmplaceBack(std.jb* pVector, ddCOM.iz* value)
    {
        int* lastSlot = (int*)((nint)pVector + 4);
        uint last = (uint)(*lastSlot);
        if ((int)last != *(int*)((nint)pVector + 8))
        {
            dux((ddCOM.iz*)(*lastSlot), value);
            int position = *lastSlot;
            *lastSlot = position + 4;
            return (ddCOM.iz*)position;
        }
        return cpo(pVector, last, value);
    }

    /// <summary>
    /// Moves the raw 32-bit address forward by one 4-byte element and returns the same iterator.
    /// </summary>
    internal static unsafe std.iy* IzIteratorIncrement(std.iy* pIterator)
    {
        *(int*)pIterator += 4;
        return pIterator;
    }

    internal static unsafe ddCOM.iz* IzIteratorDereference(std.iy* pIterator)
    {
        return (ddCOM.iz*)(*(int*)pIterator);
    }

    /// <summary>
    /// Byte distance shifted right by 2. For example, 12 bytes is 3 elements.
    /// </summary>
    internal static unsafe int IzIteratorDifference(std.jc* pIterator, std.jc* _Right)
    {
        return (*(int*)pIterator - *(int*)_Right) >> 2;
    }

    /// <summary>
    /// Zeroes first, last and end of storage, giving an empty vector that owns no storage. The
    /// growth routine then computes capacity 0.
    /// </summary>
    internal static unsafe std.jb* IzVectorConstruct(std.jb* pVector)
    {
        *(int*)pVector = 0;
        *(int*)((nint)pVector + 4) = 0;
        *(int*)((nint)pVector + 8) = 0;
        return pVector;
    }

    /// <summary>
    /// Same growth rule as IkVectorCalculateGrowth, written in unsigned arithmetic. With capacity 0
    /// the half is 0, so the result is simply _Newsize.
    /// </summary>
    internal static unsafe uint IzVectorCalculateGrowth(std.jb* _This, uint _Newsize)
    {
        uint capacity = (uint)(*(int*)((nint)_This + 8) - *(int*)_This >> 2);
        uint half = capacity >> 1;
        // Rewritten as capacity > max - half so the check itself cannot overflow. At capacity
        // 800000000 the half is 400000000, which trips the cap.
        if (capacity > 1073741823u - half)
        {
            return 1073741823u;
        }
        uint geometric = half + capacity;
        return (geometric >= _Newsize) ? geometric : _Newsize;
    }

    internal static unsafe void IzAllocatorConstruct(std.jd* allocator, ddCOM.iz* _Ptr, ddCOM.iz* value)
    {
        dux(_Ptr, value);
    }

    /// <summary>
    /// Calls duw on every element between the addresses at offsets 0 and 4. The while loop already
    /// skips an empty range.
    /// </summary>
    internal static unsafe void IzBufferDestroyElements(std.jf* pBuffer)
    {
        ddCOM.iz* end = (ddCOM.iz*)(*(int*)((nint)pBuffer + 4));
        ddCOM.iz* current = (ddCOM.iz*)(*(int*)pBuffer);
        while ((nint)current != (nint)end)
        {
            duw(current);
            current = (ddCOM.iz*)((nint)current + 4);
        }
    }

    /// <summary>
    /// Same allocation rule as IkAllocatorAllocate: counts above 1073741823 go to cag first, and
    /// 4096 bytes or more come from cay.
    /// </summary>
    internal static unsafe ddCOM.iz* IzAllocatorAllocate(std.jd* allocator, uint _Count)
    {
        if (_Count > 1073741823u)
        {
            cag();
        }
        uint size = _Count * 4u;
        void* block = (size >= 4096u) ? cay(size) : ((size != 0u) ? @new(size) : null);
        return (ddCOM.iz*)block;
    }

    /// <summary>
    /// Constructs a BACDataObject without keeping it. No handle slot is written, so
    /// DataObjectBeforeDestruction has nothing to release.
    /// </summary>
    internal static unsafe int DataObjectAfterConstruction(CBACDataObject* pDataObject)
    {
        new DDBAC.Net.BACDataObject();
        return 0;
    }

    internal static unsafe void DataObjectBeforeDestruction(CBACDataObject* pDataObject)
    {
    }

    /// <summary>
    /// Offset 32 holds the dialog's handle value and offset 36 the DialogEvent handle. Only 32 is
    /// cleared here.
    /// </summary>
    internal static unsafe int DialogAfterConstruction(CBACDialog* pThis)
    {
        *(int*)((nint)pThis + 32) = 0;
        return 0;
    }

    /// <summary>
    /// There is no lazy creation. Slot 32 must hold a handle value, because converting a zero
    /// IntPtr to GCHandle throws InvalidOperationException.
    /// </summary>
    internal static unsafe DDBAC.Net.BACDialog GetDialogFromPtr(CBACDialog* p)
    {
        IntPtr intPtr = new IntPtr(*(int*)((nint)p + 32));
        System.Runtime.InteropServices.GCHandle gCHandle = (System.Runtime.InteropServices.GCHandle)intPtr;
        return (DDBAC.Net.BACDialog)gCHandle.Target;
    }

    /// <summary>
    /// The dialog is disposed first, while its handle is still valid for lookup. After that the
    /// DialogEvent handle at 36 is freed, and then the dialog handle at 32.
    /// </summary>
    internal static unsafe void DialogBeforeDestruction(CBACDialog* pThis)
    {
        if (*(int*)((nint)pThis + 32) != 0)
        {
            DDBAC.Net.BACDialog dialogFromPtr = GetDialogFromPtr(pThis);
            // A handle can outlive its target, so a null target is skipped rather than disposed.
            if ((object)dialogFromPtr != null)
            {
                ((IDisposable)dialogFromPtr).Dispose();
            }
        }
        uint num = (uint)(*(int*)((nint)pThis + 36));
        if (num != 0)
        {
            IntPtr intPtr = new IntPtr(num);
            System.Runtime.InteropServices.GCHandle gCHandle = (System.Runtime.InteropServices.GCHandle)intPtr;
            gCHandle.Free();
            *(int*)((nint)pThis + 36) = 0;
        }
        // Slot 32 is read again after disposal and the event release, then freed. It is zeroed in
        // every case.
        num = (uint)(*(int*)((nint)pThis + 32));
        if (num != 0)
        {
            IntPtr intPtr2 = new IntPtr(num);
            System.Runtime.InteropServices.GCHandle gCHandle2 = (System.Runtime.InteropServices.GCHandle)intPtr2;
            gCHandle2.Free();
        }
        *(int*)((nint)pThis + 32) = 0;
    }

    /// <summary>
    /// Null in gives null out. Otherwise the interface pointer is used directly as the dialog
    /// object, so slot 32 must already be set.
    /// </summary>
    internal static unsafe BACDialog GetDialog(IBACDialog* piDialog)
    {
        if (piDialog == null)
        {
            return null;
        }
        return GetDialogFromPtr((CBACDialog*)piDialog);
    }

    /// <summary>
    /// pDialog is stored as the handle value itself, so it must be a GCHandle whose target is a
    /// BACDialog. A non-null value also allocates a handle for a DialogEvent bound to this dialog
    /// at offset 36. A null pDialog only writes zero.
    /// </summary>
    internal static unsafe void DialogSetNativeLink(CBACDialog* pThis, void* pDialog)
    {
        *(int*)((nint)pThis + 32) = (int)(nint)pDialog;
        if (pDialog != null)
        {
            BACDialog dialogFromPtr = GetDialogFromPtr(pThis);
            IntPtr intPtr = (IntPtr)System.Runtime.InteropServices.GCHandle.Alloc((object)new DialogEvent(pThis, dialogFromPtr));
            *(int*)((nint)pThis + 36) = (int)intPtr.ToPointer();
        }
    }

    internal static unsafe int DialogForwardWithOneArgument(CBACDialog* pThis, int argument)
    {
        // Moves the pointer back 8 bytes before calling crw, so crw receives an address 8 bytes
        // below the one passed in. The result of crw is not used, and 0 is returned.
        crw((CBACDialog*)((nint)pThis - 8), argument);
        return 0;
    }

    internal static unsafe int DialogForwardWithTwoArguments(CBACDialog* pThis, int firstArgument, int secondArgument)
    {
        // Same 8-byte adjustment as DialogForwardWithOneArgument, passing both arguments on to crv
        // and always returning 0.
        crv((CBACDialog*)((nint)pThis - 8), firstArgument, secondArgument);
        return 0;
    }

    internal static unsafe int DialogNoOperation1(CBACDialog* pThis)
    {
        // These four entries do nothing and always return 0.
        return 0;
    }

    internal static unsafe int DialogNoOperation2(CBACDialog* pThis)
    {
        return 0;
    }

    internal static unsafe int DialogNoOperation3(CBACDialog* pThis)
    {
        return 0;
    }

    internal static unsafe int DialogNoOperation4(CBACDialog* pThis)
    {
        return 0;
    }

    /// <summary>
    /// Clears the BACMessage handle slot at offset 64 so GetMessageFromPtr creates the message on
    /// first use.
    /// </summary>
    internal static unsafe int MessageAfterConstruction(CBACMessage* pMessage)
    {
        *(int*)((nint)pMessage + 64) = 0;
        return 0;
    }

    internal static unsafe void MessageBeforeDestruction(CBACMessage* pMessage)
    {
        // Frees the handle only if one was created, and zeroes the slot either way.
        uint num = (uint)(*(int*)((nint)pMessage + 64));
        if (num != 0)
        {
            IntPtr intPtr = new IntPtr(num);
            System.Runtime.InteropServices.GCHandle gCHandle = (System.Runtime.InteropServices.GCHandle)intPtr;
            gCHandle.Free();
        }
        *(int*)((nint)pMessage + 64) = 0;
    }

    /// <summary>
    /// Creates a BACMessage and its GCHandle on first lookup, then returns the handle's target from
    /// slot 64.
    /// </summary>
    internal static unsafe BACMessage GetMessageFromPtr(CBACMessage* p)
    {
        if (*(int*)((nint)p + 64) == 0)
        {
            IntPtr intPtr = (IntPtr)System.Runtime.InteropServices.GCHandle.Alloc((object)new DDBAC.Net.BACMessage());
            *(int*)((nint)p + 64) = (int)intPtr.ToPointer();
        }
        IntPtr intPtr2 = new IntPtr(*(int*)((nint)p + 64));
        System.Runtime.InteropServices.GCHandle gCHandle = (System.Runtime.InteropServices.GCHandle)intPtr2;
        return (DDBAC.Net.BACMessage)gCHandle.Target;
    }

    internal static unsafe BACMessage GetMessage(IBACMessage* piMessage)
    {
        // A null interface yields null. Any other pointer is treated as the message object itself.
        if (piMessage == null)
        {
            return null;
        }
        return GetMessageFromPtr((CBACMessage*)piMessage);
    }

    /// <summary>
    /// The stream routines from here to MsgStmClone return this one fixed negative value. By COM
    /// convention a negative result signals failure.
    /// </summary>
    internal static unsafe int MsgStmSetSize(CBACMsgStm* pStream, _ULARGE_INTEGER newSize)
    {
        return -2147467263;
    }

    internal static unsafe int MsgStmCommit(CBACMsgStm* pStream, uint commitFlags)
    {
        return -2147467263;
    }

    internal static unsafe int MsgStmRevert(CBACMsgStm* pStream)
    {
        return -2147467263;
    }

    internal static unsafe int MsgStmLockRegion(CBACMsgStm* pStream, _ULARGE_INTEGER offset, _ULARGE_INTEGER count, uint lockType)
    {
        return -2147467263;
    }

    internal static unsafe int MsgStmUnlockRegion(CBACMsgStm* pStream, _ULARGE_INTEGER offset, _ULARGE_INTEGER count, uint lockType)
    {
        return -2147467263;
    }

    internal static unsafe int MsgStmStat(CBACMsgStm* pStream, tagSTATSTG* statstg, uint statFlag)
    {
        return -2147467263;
    }

    /// <summary>
    /// Writes zero into the out pointer before failing, so the caller never reads an uninitialized
    /// clone.
    /// </summary>
    internal static unsafe int MsgStmClone(CBACMsgStm* pStream, IStream** ppi)
    {
        *(int*)ppi = 0;
        return -2147467263;
    }

    /// <summary>
    /// Offset 12 holds the BACMessageBuffer handle. It is zero until the first lookup.
    /// </summary>
    internal static unsafe int MessageBufferAfterConstruction(CBACMessageBuffer* pBuffer)
    {
        *(int*)((nint)pBuffer + 12) = 0;
        return 0;
    }

    internal static unsafe void MessageBufferBeforeDestruction(CBACMessageBuffer* pBuffer)
    {
        // The same free-then-zero pattern as MessageBeforeDestruction, applied to offset 12.
        uint num = (uint)(*(int*)((nint)pBuffer + 12));
        if (num != 0)
        {
            IntPtr intPtr = new IntPtr(num);
            System.Runtime.InteropServices.GCHandle gCHandle = (System.Runtime.InteropServices.GCHandle)intPtr;
            gCHandle.Free();
        }
        *(int*)((nint)pBuffer + 12) = 0;
    }

    /// <summary>
    /// Lazily creates the BACMessageBuffer and its handle, so repeated lookups return the same
    /// managed object.
    /// </summary>
    internal static unsafe BACMessageBuffer GetMessageBufferFromPtr(CBACMessageBuffer* p)
    {
        if (*(int*)((nint)p + 12) == 0)
        {
            IntPtr intPtr = (IntPtr)System.Runtime.InteropServices.GCHandle.Alloc((object)new DDBAC.Net.BACMessageBuffer());
            *(int*)((nint)p + 12) = (int)intPtr.ToPointer();
        }
        IntPtr intPtr2 = new IntPtr(*(int*)((nint)p + 12));
        System.Runtime.InteropServices.GCHandle gCHandle = (System.Runtime.InteropServices.GCHandle)intPtr2;
        return (DDBAC.Net.BACMessageBuffer)gCHandle.Target;
    }

    internal static unsafe BACMessageBuffer GetMessageBuffer(IBACMessageBuffer* piMessageBuffer)
    {
        // Null gives null. Otherwise the interface pointer is reinterpreted as the buffer object.
        if (piMessageBuffer == null)
        {
            return null;
        }
        return GetMessageBufferFromPtr((CBACMessageBuffer*)piMessageBuffer);
    }

    internal static unsafe int MonitorAfterConstruction(CBACMonitor* pMonitor)
    {
        // Unlike most types here, the MonitorEvent handle is created eagerly, and the event is
        // bound to this native monitor.
        IntPtr intPtr = (IntPtr)System.Runtime.InteropServices.GCHandle.Alloc((object)new MonitorEvent(pMonitor));
        *(int*)((nint)pMonitor + 32) = (int)intPtr.ToPointer();
        return 0;
    }

    internal static unsafe void MonitorBeforeDestruction(CBACMonitor* pMonitor)
    {
        // Releases the MonitorEvent handle at offset 32 if one exists and clears the slot.
        uint num = (uint)(*(int*)((nint)pMonitor + 32));
        if (num != 0)
        {
            IntPtr intPtr = new IntPtr(num);
            System.Runtime.InteropServices.GCHandle gCHandle = (System.Runtime.InteropServices.GCHandle)intPtr;
            gCHandle.Free();
        }
        *(int*)((nint)pMonitor + 32) = 0;
    }

    /// <summary>
    /// Chooses a native security object from the prefix of the media detail ID. A null ID throws at
    /// the first StartsWith call.
    /// </summary>
    internal static unsafe IBACSecurity* CreateSecurity(DDBAC.Net.IBACSecurity aSecurity)
    {
        IBACSecurity* result = null;
        string text = aSecurity.GetSecurityMediaDetailID();
        // The three prefixes start with different letters, so at most one branch runs. An ID
        // matching none of them returns null.
        if (text.StartsWith("File"))
        {
            result = CreateRDHSecurity(aSecurity);
        }
        if (text.StartsWith("Chipkarte"))
        {
            result = CreateICCSecurity(aSecurity);
        }
        if (text.StartsWith("Pin"))
        {
            result = CreatePINSecurity(aSecurity);
        }
        return result;
    }

    internal static unsafe int SegmentAfterConstruction(CBACSegment* pSegment)
    {
        *(int*)((nint)pSegment + 68) = 0;
        return 0;
    }

    internal static unsafe void SegmentBeforeDestruction(CBACSegment* pSegment)
    {
        // Frees the segment handle when present. The slot is zeroed unconditionally.
        uint num = (uint)(*(int*)((nint)pSegment + 68));
        if (num != 0)
        {
            IntPtr intPtr = new IntPtr(num);
            System.Runtime.InteropServices.GCHandle gCHandle = (System.Runtime.InteropServices.GCHandle)intPtr;
            gCHandle.Free();
        }
        *(int*)((nint)pSegment + 68) = 0;
    }

    /// <summary>
    /// Creates the BACSegment and its handle the first time, then returns the target from offset
    /// 68.
    /// </summary>
    internal static unsafe BACSegment GetSegmentFromPtr(CBACSegment* p)
    {
        if (*(int*)((nint)p + 68) == 0)
        {
            IntPtr intPtr = (IntPtr)System.Runtime.InteropServices.GCHandle.Alloc((object)new DDBAC.Net.BACSegment());
            *(int*)((nint)p + 68) = (int)intPtr.ToPointer();
        }
        IntPtr intPtr2 = new IntPtr(*(int*)((nint)p + 68));
        System.Runtime.InteropServices.GCHandle gCHandle = (System.Runtime.InteropServices.GCHandle)intPtr2;
        return (DDBAC.Net.BACSegment)gCHandle.Target;
    }

    internal static unsafe BACSegment GetSegment(IBACSegment* piSegment)
    {
        // Null interface gives null. Otherwise the pointer is used as the segment object with no
        // adjustment.
        if (piSegment == null)
        {
            return null;
        }
        return GetSegmentFromPtr((CBACSegment*)piSegment);
    }

    /// <summary>
    /// ReleaseKl and ReleaseKn both pass their pointer, reinterpreted as ATL.ko*, to dxq. ReleaseKm
    /// passes its pointer to dxx.
    /// </summary>
    internal static unsafe void ReleaseKl(ATL.kl* pValue)
    {
        dxq((ATL.ko*)pValue);
    }

    internal static unsafe void ReleaseKm(ATL.km* pValue)
    {
        dxx((ATL.at*)pValue);
    }

    internal static unsafe void ReleaseKn(ATL.kn* pValue)
    {
        dxq((ATL.ko*)pValue);
    }

    /// <summary>
    /// Clears both slots. Offset 64 holds the BACSegments handle used below.
    /// </summary>
    internal static unsafe int SegmentsAfterConstruction(CBACSegments* pSegments)
    {
        *(int*)((nint)pSegments + 64) = 0;
        *(int*)((nint)pSegments + 68) = 0;
        return 0;
    }

    /// <summary>
    /// Creates the BACSegments collection and its handle on first lookup, then returns it from
    /// offset 64.
    /// </summary>
    internal static unsafe DDBAC.Net.BACSegments GetSegmentsFromPtr(CBACSegments* pSegments)
    {
        if (*(int*)((nint)pSegments + 64) == 0)
        {
            IntPtr intPtr = (IntPtr)System.Runtime.InteropServices.GCHandle.Alloc((object)new DDBAC.Net.BACSegments());
            *(int*)((nint)pSegments + 64) = (int)intPtr.ToPointer();
        }
        IntPtr intPtr2 = new IntPtr(*(int*)((nint)pSegments + 64));
        System.Runtime.InteropServices.GCHandle gCHandle = (System.Runtime.InteropServices.GCHandle)intPtr2;
        return (DDBAC.Net.BACSegments)gCHandle.Target;
    }

    /// <summary>
    /// Calls dyi on each kv element, then makes last equal first. Capacity is kept.
    /// </summary>
    internal static unsafe void KvVectorClear(std.kx* pVector)
    {
        uint first = (uint)(*(int*)pVector);
        uint last = (uint)(*(int*)((nint)pVector + 4));
        if (first != last)
        {
            ddCOM.kv* current = (ddCOM.kv*)first;
            ddCOM.kv* end = (ddCOM.kv*)last;
            while ((nint)current != (nint)end)
            {
                dyi(current);
                current = (ddCOM.kv*)((nint)current + 4);
            }
            *(int*)((nint)pVector + 4) = *(int*)pVector;
        }
    }

    /// <summary>
    /// Calls dyi on each 4-byte slot in [_First, _Last).
    /// </summary>
    internal static unsafe void KvDestroyRange(ddCOM.kv* _First, ddCOM.kv* _Last, std.ky* _Al)
    {
        while ((nint)_First != (nint)_Last)
        {
            dyi(_First);
            _First = (ddCOM.kv*)((nint)_First + 4);
        }
    }

    /// <summary>
    /// Same in-place append as IkVectorEmplaceBack, using dyj to construct and cwp when the vector
    /// is full.
    /// </summary>
    internal static unsafe ddCOM.kv* KvVectorEmplaceBack(std.kx* pVector, ddCOM.kv* value)
    {
        ddCOM.kv** ptr = (ddCOM.kv**)((nint)pVector + 4);
        uint num = (uint)(*(int*)ptr);
        if ((int)num != *(int*)((nint)pVector + 8))
        {
            ddCOM.kv** num2 = ptr;
            dyj((ddCOM.kv*)(*(int*)num2), value);
            int position = *(int*)num2;
            *(int*)num2 = position + 4;
            return (ddCOM.kv*)position;
        }
        return cwp(pVector, num, value);
    }

    /// <summary>
    /// Destroys the single kv element stored 4 bytes into the holder.
    /// </summary>
    internal static unsafe void KvHolderDestroy(std.la* pHolder)
    {
        dyi((ddCOM.kv*)((nint)pHolder + 4));
    }

    internal static unsafe std.kt* KvIteratorIncrement(std.kt* pIterator)
    {
        *(int*)pIterator += 4;
        return pIterator;
    }

    internal static unsafe ddCOM.kv* KvIteratorDereference(std.kt* pIterator)
    {
        return (ddCOM.kv*)(*(int*)pIterator);
    }

    /// <summary>
    /// Byte difference shifted right by 2 gives the element count.
    /// </summary>
    internal static unsafe int KvIteratorDifference(std.ku* pIterator, std.ku* _Right)
    {
        return (*(int*)pIterator - *(int*)_Right) >> 2;
    }

    internal static unsafe void KvAllocatorConstruct(std.ky* allocator, ddCOM.kv* _Ptr, ddCOM.kv* value)
    {
        dyj(_Ptr, value);
    }

    /// <summary>
    /// Same rule as IkVectorCalculateGrowth: capacity plus half, capped at 1073741823 and never
    /// below _Newsize. For example, capacity 4 proposes 6.
    /// </summary>
    internal static unsafe uint KvVectorCalculateGrowth(std.kx* _This, uint _Newsize)
    {
        int num = *(int*)((nint)_This + 8) - *(int*)_This >> 2;
        int num2 = (int)((uint)num >> 1);
        uint num3 = (uint)num;
        int num4 = (int)(1073741823u - num3);
        if (num2 > num4)
        {
            return 1073741823u;
        }
        int num5 = (int)(num3 + num2);
        uint num6 = (((uint)num5 >= _Newsize) ? ((uint)num5) : _Newsize);
        return num6;
    }

    /// <summary>
    /// Calls dyi on every element between offsets 0 and 4. The guard stops the do-while from
    /// touching an empty range.
    /// </summary>
    internal static unsafe void KvBufferDestroyElements(std.lb* pBuffer)
    {
        ddCOM.kv* ptr = (ddCOM.kv*)(*(int*)((nint)pBuffer + 4));
        void* ptr2 = (void*)(*(int*)pBuffer);
        ddCOM.kv* ptr3 = (ddCOM.kv*)ptr2;
        if ((nint)ptr2 != (nint)ptr)
        {
            do
            {
                dyi(ptr3);
                ddCOM.kv* ptr4 = (ddCOM.kv*)((nint)ptr3 + 4);
                ptr3 = ptr4;
            }
            while ((nint)ptr3 != (nint)ptr);
        }
    }

    internal static unsafe ddCOM.kv* KvAllocatorAllocate(std.ky* allocator, uint _Count)
    {
        if (_Count > 1073741823)
        {
            cag();
        }
        uint num = _Count * 4;
        void* block = (num >= 4096) ? cay(num) : ((num == 0) ? null : @new(num));
        return (ddCOM.kv*)block;
    }

    /// <summary>
    /// The slot is zeroed and then filled at once, so every SepaMessage has a BACSepaMessage from
    /// construction onward.
    /// </summary>
    internal static unsafe int SepaMessageAfterConstruction(CBACSepaMessage* pMessage)
    {
        *(int*)((nint)pMessage + 64) = 0;
        IntPtr intPtr = (IntPtr)System.Runtime.InteropServices.GCHandle.Alloc((object)new DDBAC.Net.BACSepaMessage());
        *(int*)((nint)pMessage + 64) = (int)intPtr.ToPointer();
        return 0;
    }

    internal static unsafe void SepaMessageBeforeDestruction(CBACSepaMessage* pMessage)
    {
        // Frees the handle if present and zeroes offset 64.
        uint num = (uint)(*(int*)((nint)pMessage + 64));
        if (num != 0)
        {
            IntPtr intPtr = new IntPtr(num);
            System.Runtime.InteropServices.GCHandle gCHandle = (System.Runtime.InteropServices.GCHandle)intPtr;
            gCHandle.Free();
        }
        *(int*)((nint)pMessage + 64) = 0;
    }

    /// <summary>
    /// Has no zero check, because SepaMessageAfterConstruction always fills slot 64 before any
    /// lookup.
    /// </summary>
    internal static unsafe BACSepaMessage GetSepaMessageFromPtr(CBACSepaMessage* p)
    {
        IntPtr intPtr = new IntPtr(*(int*)((nint)p + 64));
        System.Runtime.InteropServices.GCHandle gCHandle = (System.Runtime.InteropServices.GCHandle)intPtr;
        return (DDBAC.Net.BACSepaMessage)gCHandle.Target;
    }

    /// <summary>
    /// Offset 12 holds the BACSepaOrder handle. It starts at zero.
    /// </summary>
    internal static unsafe int SepaOrderAfterConstruction(CBACSepaOrder* pOrder)
    {
        *(int*)((nint)pOrder + 12) = 0;
        return 0;
    }

    internal static unsafe void SepaOrderBeforeDestruction(CBACSepaOrder* pOrder)
    {
        // Frees the order handle if one was stored and clears the slot.
        uint num = (uint)(*(int*)((nint)pOrder + 12));
        if (num != 0)
        {
            IntPtr intPtr = new IntPtr(num);
            System.Runtime.InteropServices.GCHandle gCHandle = (System.Runtime.InteropServices.GCHandle)intPtr;
            gCHandle.Free();
        }
        *(int*)((nint)pOrder + 12) = 0;
    }

    /// <summary>
    /// There is no lazy creation. Callers must make sure offset 12 is nonzero, since a zero IntPtr
    /// cannot be converted to a GCHandle.
    /// </summary>
    internal static unsafe BACSepaOrder GetBACSepaOrderFromPtr(CBACSepaOrder* p)
    {
        IntPtr intPtr = new IntPtr(*(int*)((nint)p + 12));
        System.Runtime.InteropServices.GCHandle gCHandle = (System.Runtime.InteropServices.GCHandle)intPtr;
        return (DDBAC.Net.BACSepaOrder)gCHandle.Target;
    }

    internal static unsafe void ReleaseLg(ATL.lg* pValue)
    {
        // Passes the value, reinterpreted as ATL.lh*, to dyx, the same call LgVectorClear makes
        // for each element.
        dyx((ATL.lh*)pValue);
    }

    /// <summary>
    /// Reads the BACSepaOrders handle at offset 24 with no zero check, so the slot must already be
    /// filled.
    /// </summary>
    internal static unsafe BACSepaOrders GetBACSepaOrdersFromPtr(CBACSepaOrders* p)
    {
        IntPtr intPtr = new IntPtr(*(int*)((nint)p + 24));
        System.Runtime.InteropServices.GCHandle gCHandle = (System.Runtime.InteropServices.GCHandle)intPtr;
        return (DDBAC.Net.BACSepaOrders)gCHandle.Target;
    }

    internal static unsafe int SepaOrdersAfterConstruction(CBACSepaOrders* pOrders)
    {
        *(int*)((nint)pOrders + 24) = 0;
        return 0;
    }

    internal static unsafe void SepaOrdersBeforeDestruction(CBACSepaOrders* pOrders)
    {
        // daj runs on the native object before its handle is freed. The slot is zeroed even when
        // it was already empty.
        if (*(int*)((nint)pOrders + 24) != 0)
        {
            daj(pOrders);
            IntPtr intPtr = new IntPtr(*(int*)((nint)pOrders + 24));
            System.Runtime.InteropServices.GCHandle gCHandle = (System.Runtime.InteropServices.GCHandle)intPtr;
            gCHandle.Free();
        }
        *(int*)((nint)pOrders + 24) = 0;
    }

    /// <summary>
    /// Calls dyx on each lg element, then resets last to first, keeping the storage.
    /// </summary>
    internal static unsafe void LgVectorClear(std.lj* pVector)
    {
        uint first = (uint)(*(int*)pVector);
        uint last = (uint)(*(int*)((nint)pVector + 4));
        if (first != last)
        {
            ATL.lg* current = (ATL.lg*)first;
            ATL.lg* end = (ATL.lg*)last;
            while ((nint)current != (nint)end)
            {
                dyx((ATL.lh*)current);
                current = (ATL.lg*)((nint)current + 4);
            }
            *(int*)((nint)pVector + 4) = *(int*)pVector;
        }
    }

    /// <summary>
    /// Calls dyx on each 4-byte slot until _First reaches _Last.
    /// </summary>
    internal static unsafe void LgDestroyRange(ATL.lg* _First, ATL.lg* _Last, std.ll* _Al)
    {
        while ((nint)_First != (nint)_Last)
        {
            dyx((ATL.lh*)_First);
            _First = (ATL.lg*)((nint)_First + 4);
        }
    }

    /// <summary>
    /// Same append steps as IkVectorEmplaceBack, with dyu to construct in place and dba when there
    /// is no room.
    /// </summary>
    internal static unsafe ATL.lg* LgVectorEmplaceBack(std.lj* pVector, ATL.lg* value)
    {
        ATL.lg** ptr = (ATL.lg**)((nint)pVector + 4);
        uint num = (uint)(*(int*)ptr);
        if ((int)num != *(int*)((nint)pVector + 8))
        {
            ATL.lg** num2 = ptr;
            dyu((ATL.lg*)(*(int*)num2), value);
            int position = *(int*)num2;
            *(int*)num2 = position + 4;
            return (ATL.lg*)position;
        }
        return dba(pVector, num, value);
    }

    internal static unsafe std.lf* LgIteratorIncrement(std.lf* pIterator)
    {
        *(int*)pIterator += 4;
        return pIterator;
    }

    internal static unsafe ATL.lg* LgIteratorDereference(std.lf* pIterator)
    {
        return (ATL.lg*)(*(int*)pIterator);
    }

    /// <summary>
    /// Byte distance shifted right by 2. For example, 20 bytes gives 5 elements.
    /// </summary>
    internal static unsafe int LgIteratorDifference(std.lk* pIterator, std.lk* _Right)
    {
        return (*(int*)pIterator - *(int*)_Right) >> 2;
    }

    /// <summary>
    /// Grows by half with the 1073741823 cap. For example, capacity 3 proposes 4 because the half
    /// rounds down to 1.
    /// </summary>
    internal static unsafe uint LgVectorCalculateGrowth(std.lj* _This, uint _Newsize)
    {
        int num = *(int*)((nint)_This + 8) - *(int*)_This >> 2;
        int num2 = (int)((uint)num >> 1);
        uint num3 = (uint)num;
        int num4 = (int)(1073741823u - num3);
        if (num2 > num4)
        {
            return 1073741823u;
        }
        int num5 = (int)(num3 + num2);
        uint num6 = (((uint)num5 >= _Newsize) ? ((uint)num5) : _Newsize);
        return num6;
    }

    internal static unsafe void LgAllocatorConstruct(std.ll* allocator, ATL.lg* _Ptr, ATL.lg* value)
    {
        dyu(_Ptr, value);
    }

    /// <summary>
    /// Calls dyx on every element between offsets 0 and 4, skipping the loop when they are equal.
    /// </summary>
    internal static unsafe void LgBufferDestroyElements(std.ln* pBuffer)
    {
        ATL.lg* ptr = (ATL.lg*)(*(int*)((nint)pBuffer + 4));
        void* ptr2 = (void*)(*(int*)pBuffer);
        ATL.lg* ptr3 = (ATL.lg*)ptr2;
        if ((nint)ptr2 != (nint)ptr)
        {
            do
            {
                dyx((ATL.lh*)ptr3);
                ATL.lg* ptr4 = (ATL.lg*)((nint)ptr3 + 4);
                ptr3 = ptr4;
            }
            while ((nint)ptr3 != (nint)ptr);
        }
    }

    internal static unsafe ATL.lg* LgAllocatorAllocate(std.ll* allocator, uint _Count)
    {
        if (_Count > 1073741823)
        {
            cag();
        }
        uint num = _Count * 4;
        void* block = (num >= 4096) ? cay(num) : ((num == 0) ? null : @new(num));
        return (ATL.lg*)block;
    }

    /// <summary>
    /// Offset 12 holds the BACSignature handle value, cleared at construction.
    /// </summary>
    internal static unsafe int SignatureAfterConstruction(CBACSignature* pSignature)
    {
        *(int*)((nint)pSignature + 12) = 0;
        return 0;
    }

    internal static unsafe void SignatureBeforeDestruction(CBACSignature* pSignature)
    {
        // Frees the signature handle if present, then clears offset 12.
        uint num = (uint)(*(int*)((nint)pSignature + 12));
        if (num != 0)
        {
            IntPtr intPtr = new IntPtr(num);
            System.Runtime.InteropServices.GCHandle gCHandle = (System.Runtime.InteropServices.GCHandle)intPtr;
            gCHandle.Free();
        }
        *(int*)((nint)pSignature + 12) = 0;
    }

    /// <summary>
    /// Takes the raw handle value itself, not the native object, and returns its BACSignature
    /// target.
    /// </summary>
    internal static unsafe BACSignature GetSignatureFromPtr(void* p)
    {
        IntPtr intPtr = new IntPtr(p);
        System.Runtime.InteropServices.GCHandle gCHandle = (System.Runtime.InteropServices.GCHandle)intPtr;
        return (DDBAC.Net.BACSignature)gCHandle.Target;
    }

    /// <summary>
    /// Passes the member 8 bytes into the signature to dsf.
    /// </summary>
    internal static unsafe void SignatureReleaseInner(CBACSignature* pSignature)
    {
        dsf((ATL.dv*)((nint)pSignature + 8));
    }

    /// <summary>
    /// Clears offset 24 of the signatures object.
    /// </summary>
    internal static unsafe int SignaturesAfterConstruction(CBACSignatures* pSignatures)
    {
        *(int*)((nint)pSignatures + 24) = 0;
        return 0;
    }

    /// <summary>
    /// Calls dzj on each lr element, then sets last to first so the vector is empty but keeps its
    /// capacity.
    /// </summary>
    internal static unsafe void LrVectorClear(std.lt* pVector)
    {
        uint first = (uint)(*(int*)pVector);
        uint last = (uint)(*(int*)((nint)pVector + 4));
        if (first != last)
        {
            ddCOM.lr* current = (ddCOM.lr*)first;
            ddCOM.lr* end = (ddCOM.lr*)last;
            while ((nint)current != (nint)end)
            {
                dzj(current);
                current = (ddCOM.lr*)((nint)current + 4);
            }
            *(int*)((nint)pVector + 4) = *(int*)pVector;
        }
    }

    /// <summary>
    /// Tearing down the whole lr vector is delegated to dcf.
    /// </summary>
    internal static unsafe void LrVectorDestroy(std.lt* pVector)
    {
        dcf(pVector);
    }

    /// <summary>
    /// Calls dzj on each 4-byte slot in [_First, _Last).
    /// </summary>
    internal static unsafe void LrDestroyRange(ddCOM.lr* _First, ddCOM.lr* _Last, std.lv* _Al)
    {
        while ((nint)_First != (nint)_Last)
        {
            dzj(_First);
            _First = (ddCOM.lr*)((nint)_First + 4);
        }
    }

    /// <summary>
    /// Same append steps as IkVectorEmplaceBack, with dzk constructing in place and dcn handling a
    /// full vector.
    /// </summary>
    internal static unsafe ddCOM.lr* LrVectorEmplaceBack(std.lt* pVector, ddCOM.lr* value)
    {
        ddCOM.lr** ptr = (ddCOM.lr**)((nint)pVector + 4);
        uint num = (uint)(*(int*)ptr);
        if ((int)num != *(int*)((nint)pVector + 8))
        {
            ddCOM.lr** num2 = ptr;
            dzk((ddCOM.lr*)(*(int*)num2), value);
            int position = *(int*)num2;
            *(int*)num2 = position + 4;
            return (ddCOM.lr*)position;
        }
        return dcn(pVector, num, value);
    }

    internal static unsafe std.lq* LrIteratorIncrement(std.lq* pIterator)
    {
        *(int*)pIterator += 4;
        return pIterator;
    }

    internal static unsafe ddCOM.lr* LrIteratorDereference(std.lq* pIterator)
    {
        return (ddCOM.lr*)(*(int*)pIterator);
    }

    /// <summary>
    /// Byte difference shifted right by 2 gives a signed element count.
    /// </summary>
    internal static unsafe int LrIteratorDifference(std.lu* pIterator, std.lu* _Right)
    {
        return (*(int*)pIterator - *(int*)_Right) >> 2;
    }

    /// <summary>
    /// Zeroes the three header words, giving an empty lr vector with no storage.
    /// </summary>
    internal static unsafe std.lt* LrVectorConstruct(std.lt* pVector)
    {
        *(int*)pVector = 0;
        *(int*)((nint)pVector + 4) = 0;
        *(int*)((nint)pVector + 8) = 0;
        return pVector;
    }

    /// <summary>
    /// Capacity plus half, capped at 1073741823 and raised to _Newsize when that is larger. For
    /// example, capacity 0 with _Newsize 1 returns 1.
    /// </summary>
    internal static unsafe uint LrVectorCalculateGrowth(std.lt* _This, uint _Newsize)
    {
        int num = *(int*)((nint)_This + 8) - *(int*)_This >> 2;
        int num2 = (int)((uint)num >> 1);
        uint num3 = (uint)num;
        int num4 = (int)(1073741823u - num3);
        if (num2 > num4)
        {
            return 1073741823u;
        }
        int num5 = (int)(num3 + num2);
        uint num6 = (((uint)num5 >= _Newsize) ? ((uint)num5) : _Newsize);
        return num6;
    }

    internal static unsafe void LrAllocatorConstruct(std.lv* allocator, ddCOM.lr* _Ptr, ddCOM.lr* value)
    {
        dzk(_Ptr, value);
    }

    /// <summary>
    /// Calls dzj on every element between offsets 0 and 4. The guard keeps an empty range
    /// untouched.
    /// </summary>
    internal static unsafe void LrBufferDestroyElements(std.lx* pBuffer)
    {
        ddCOM.lr* ptr = (ddCOM.lr*)(*(int*)((nint)pBuffer + 4));
        void* ptr2 = (void*)(*(int*)pBuffer);
        ddCOM.lr* ptr3 = (ddCOM.lr*)ptr2;
        if ((nint)ptr2 != (nint)ptr)
        {
            do
            {
                dzj(ptr3);
                ddCOM.lr* ptr4 = (ddCOM.lr*)((nint)ptr3 + 4);
                ptr3 = ptr4;
            }
            while ((nint)ptr3 != (nint)ptr);
        }
    }

    internal static unsafe ddCOM.lr* LrAllocatorAllocate(std.lv* allocator, uint _Count)
    {
        if (_Count > 1073741823)
        {
            cag();
        }
        uint num = _Count * 4;
        void* block = (num >= 4096) ? cay(num) : ((num == 0) ? null : @new(num));
        return (ddCOM.lr*)block;
    }

    /// <summary>
    /// Makes the child element named by sTag hold sValue. It is created when missing and a value is
    /// given, updated when present, and removed when sValue is null. The removed or updated element
    /// is returned, or null when none existed and sValue is null.
    /// </summary>
    internal static System.Xml.XmlElement appendBankDataItem(System.Xml.XmlNode oNode, string sTag, string sValue)
    {
        // sTag is evaluated as an XPath relative to oNode, so a plain name finds the first child
        // element with that name. A non-element match fails the cast.
        System.Xml.XmlElement val = (System.Xml.XmlElement)oNode.SelectSingleNode(sTag);
        // The element is created only when there is a value to store, so a null value never adds
        // an empty element.
        if (val == null && sValue != null)
        {
            val = oNode.OwnerDocument.CreateElement(sTag);
            oNode.AppendChild(val);
        }
        if (sValue == null)
        {
            if (val != null)
            {
                // The removed element is still returned, now detached from oNode.
                oNode.RemoveChild(val);
            }
        }
        else
        {
            // Setting InnerText replaces any existing content. For example, an element holding "A"
            // set to "B" ends up holding only "B".
            val.InnerText = sValue;
        }
        return val;
    }
}
