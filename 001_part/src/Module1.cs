/*
 * Converts between native strings (NUL-terminated byte strings, BSTRs and a small-buffer string
 * layout) and managed strings, and manages vectors of 4-byte elements that keep begin, end and
 * end-of-storage pointers. It also ties native wrapper structs to managed objects through a
 * GCHandle value kept in a fixed slot of each struct. Wrappers follow an Init, Get, Free cycle:
 * Init zeroes or fills the slot, Get turns the stored int back into a GCHandle and returns its
 * Target (some Get methods create the object on first use), and Free releases the handle and
 * zeroes the slot. XML helpers load a response, throw BACException when its Status reports an
 * error, and read or write child element text. An assembly resolve handler returns the assemblies
 * that InitResolver loads once into the Resolver fields.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using DDBAC.Net;

internal partial class Module1
{
	internal static unsafe void CriticalSectionTerm(ATL.CComCriticalSection* section)
	{
	}

	internal static unsafe char* AnsiToBstr(sbyte* psz, uint nLen)
	{
		sbyte* end;
		// An nLen of 0 means measure psz up to its NUL; an empty string then yields null instead
		// of an empty BSTR.
		if (nLen == 0)
		{
			end = psz;
			if (*psz != 0)
			{
				do
				{
					end = end + 1;
				}
				while (*end != 0);
			}
			nLen = (uint)(end - psz);
			if (nLen == 0)
			{
				return null;
			}
		}
		char* target;
		char* bstr = target = SysAllocStringLen(null, nLen);
		if (nLen != 0)
		{
			// Each byte is zero-extended to a char, so 0xE9 becomes U+00E9; no code page
			// conversion takes place.
			do
			{
				nLen--;
				*target = (char)(byte)(*psz);
				target++;
				psz++;
			}
			while (nLen != 0);
		}
		return bstr;
	}

	internal static unsafe void BstrToAnsi(char* bs, sbyte* psz, uint nBufSize)
	{
		if (bs == null)
		{
			*psz = 0;
		}
		else
		{
			// The +1 includes the BSTR's terminating NUL. An nBufSize of 0 leaves the count
			// uncapped; otherwise the count is capped to nBufSize, so a 10-char BSTR copied into
			// an 8-byte buffer copies 8 bytes.
			uint count = SysStringLen(bs) + 1;
			if (nBufSize != 0)
			{
				uint limited;
				if (count >= nBufSize)
				{
					limited = nBufSize;
				}
				else
				{
					limited = count;
				}
				count = limited;
			}
			char* source = bs;
			if (count != 0)
			{
				// Only the low byte of each UTF-16 unit is kept, so U+0141 becomes 0x41.
				do
				{
					count--;
					*psz = (sbyte)(byte)(*(short*)source);
					psz++;
					source++;
				}
				while (count != 0);
			}
		}
	}

	internal static unsafe void StringBaseInit(std.bc* str)
	{
	}

	/// <summary>
	/// Sets the layout that AssignString reads: the length at offset 16 is 0, the capacity at
	/// offset 20 is 15 (the inline buffer size), and the inline buffer starts with a NUL.
	/// </summary>
	internal static unsafe void InitEmptyString(std.ap* str)
	{
		*(int*)((byte*)str + 16) = 0;
		*(int*)((byte*)str + 20) = 15;
		*(sbyte*)str = 0;
	}

	internal static unsafe void InitStringBuffer(std.bd._Bxty* buffer)
	{
	}

	/// <summary>
	/// Fixed limit, independent of str.
	/// </summary>
	internal static unsafe uint StringMaxSize(std.ap* str)
	{
		return 0x7FFFFFFF;
	}

	/// <summary>
	/// The capacity is raised by one for the NUL terminator while the allocation is sized, then
	/// restored, so the caller's value ends unchanged; a capacity of 31 asks for 32 bytes. Requests
	/// of 4096 bytes or more go through AllocateAligned, and a zero size yields null.
	/// </summary>
	internal static unsafe sbyte* AllocateStringBuffer(std.be* _Al, uint* _Capacity)
	{
		*(int*)_Capacity += 1;
		uint size = (uint)(*(int*)_Capacity);
		void* result;
		if (size >= 4096)
		{
			result = AllocateAligned(size);
		}
		else if (size != 0)
		{
			result = @new(size);
		}
		else
		{
			result = null;
		}
		*(int*)_Capacity -= 1;
		return (sbyte*)result;
	}

	/// <summary>
	/// Over-allocates by 35 bytes, rounds block+35 down to a multiple of 32, and stores the raw
	/// block address in the 4 bytes just below the returned pointer. Example: block 0x1004 gives
	/// 0x1027 &amp; ~31 = 0x1020, with 0x1004 written at 0x101C. The result is at least 4 bytes
	/// past block, so that slot lies inside the allocation.
	/// </summary>
	internal static unsafe void* AllocateAligned(uint _Bytes)
	{
		uint size = _Bytes + 35;
		// A sum that does not exceed _Bytes means the addition wrapped past the 32-bit range; cag
		// is called in that case.
		if (size <= _Bytes)
		{
			cag();
		}
		uint block = (uint)@new(size);
		if (block != 0)
		{
			void* result = (void*)((block + 35u) & 4294967264u);
			*((int*)result - 1) = (int)block;
			return result;
		}
		// Reached only when @new returned a null block.
		_invalid_parameter_noinfo_noreturn();
		return null;
	}

	/// <summary>
	/// SysStringByteLen reports bytes, so shifting right by one gives the UTF-16 char count; a null
	/// BSTR counts as 0.
	/// </summary>
	internal static unsafe uint BstrLength(ddCOM.au* bstr)
	{
		char* value = *(char**)bstr;
		uint result;
		if (value == null)
		{
			result = 0u;
		}
		else
		{
			result = (uint)SysStringByteLen(value) >> 1;
		}
		return result;
	}

	/// <summary>
	/// Zeroing after the free makes a repeated call do nothing.
	/// </summary>
	internal static unsafe void FreeBstr(ddCOM.au* bstr)
	{
		uint value = (uint)(*(int*)bstr);
		if (value != 0)
		{
			SysFreeString((char*)value);
			*(int*)bstr = 0;
		}
	}

	/// <summary>
	/// Starts the wrapper with a null BSTR, so FreeBstr and ClearBstrAddress find nothing to free.
	/// </summary>
	internal static unsafe ddCOM.au* ConstructBstr(ddCOM.au* bstr)
	{
		*(int*)bstr = 0;
		return bstr;
	}

	/// <summary>
	/// Frees any current BSTR first, so the returned address can be filled as an out parameter
	/// without leaking the old string.
	/// </summary>
	internal static unsafe char** ClearBstrAddress(ddCOM.au* bstr)
	{
		uint value = (uint)(*(int*)bstr);
		if (value != 0)
		{
			SysFreeString((char*)value);
			*(int*)bstr = 0;
		}
		return (char**)bstr;
	}

	/// <summary>
	/// Measures psz to its NUL, gets a buffer of that many chars from cbh, and widens each byte to
	/// a char as AnsiToBstr does. The buffer pointer is stored as the wrapper's first field.
	/// </summary>
	internal static unsafe ddCOM.au* ConstructBstr(ddCOM.au* bstr, sbyte* psz)
	{
		sbyte* end = psz;
		if (*psz != 0)
		{
			do
			{
				end++;
			}
			while (*end != 0);
		}
		uint length = (uint)(end - psz);
		sbyte* source = psz;
		char* buffer = cbh(length);
		char* target = buffer;
		if (length != 0)
		{
			do
			{
				*target = (char)(byte)(*source);
				target++;
				source++;
				length--;
			}
			while (length != 0);
		}
		*(int*)bstr = (int)buffer;
		return bstr;
	}

	internal static unsafe _SYSTEMTIME* DateToSystemTime(ddCOM.Date* date, _SYSTEMTIME* systemTime)
	{
		// The Date is read as a double and passed to VariantTimeToSystemTime, which fills
		// systemTime; the status that call returns is not checked.
		VariantTimeToSystemTime(*(double*)date, systemTime);
		return systemTime;
	}

	/// <summary>
	/// Rejects a cchDest of 0, or one above 0x7FFFFFFF, with a negative error code. In the
	/// too-large case the destination is set to an empty string; a zero-size buffer is not touched.
	/// Valid sizes go to StringCopyWorker with a copy limit of 0x7FFFFFFE chars.
	/// </summary>
	internal static unsafe int StringCchCopyA(sbyte* pszDest, uint cchDest, sbyte* pszSrc)
	{
		int check = 0;
		if (cchDest == 0 || cchDest > 2147483647u)
		{
			check = -2147024809;
		}
		int result = check;
		if (check >= 0)
		{
			result = StringCopyWorker(pszDest, cchDest, null, pszSrc, 2147483646u);
		}
		else if (cchDest > 0)
		{
			*pszDest = 0;
		}
		return result;
	}

	/// <summary>
	/// Reads the source through pszDest + offset, so advancing pszDest also advances the source
	/// position. Copying stops at the source NUL, after cchToCopy chars, or when the destination is
	/// full. A full destination backs up one byte to make room for the terminator and returns a
	/// negative status. Example: cchDest 4 and source "abcdef" copies a, b, c, d, then overwrites d
	/// with NUL, leaving "abc" and a count of 3.
	/// </summary>
	internal static unsafe int StringCopyWorker(sbyte* pszDest, uint cchDest, uint* pcchNewDestLength, sbyte* pszSrc, uint cchToCopy)
	{
		int result = 0;
		uint copied = 0u;
		if (cchDest != 0)
		{
			uint remaining = cchToCopy;
			int offset = (int)(pszSrc - pszDest);
			while (remaining != 0)
			{
				sbyte ch = *(pszDest + offset);
				if (ch == 0)
				{
					break;
				}
				*pszDest = ch;
				pszDest++;
				cchDest--;
				remaining--;
				copied++;
				if (cchDest == 0)
				{
					break;
				}
			}
		}
		if (cchDest == 0)
		{
			pszDest--;
			copied--;
			result = -2147024774;
		}
		*pszDest = 0;
		// When requested, the reported count excludes the terminator.
		if (pcchNewDestLength != null)
		{
			*(int*)pcchNewDestLength = (int)copied;
		}
		return result;
	}

	/// <summary>
	/// If the error holds its own description string at offset 284, a new BSTR copy of it is
	/// returned; otherwise ccb supplies the text.
	/// </summary>
	internal static unsafe char* GetErrorDescription(ddCOM.Error* error)
	{
		uint description = (uint)(*(int*)((byte*)error + 284));
		char* result;
		if (description != 0)
		{
			result = SysAllocString((char*)description);
		}
		else
		{
			result = ccb((ddCOM.Exception*)error);
		}
		return result;
	}

	/// <summary>
	/// Compares the two 16-byte GUIDs as four 32-bit words; returns 1 when all four match and 0
	/// otherwise.
	/// </summary>
	internal static unsafe int InlineIsEqualGUID(_GUID* rguid1, _GUID* rguid2)
	{
		int equal;
		if (*(int*)rguid1 == *(int*)rguid2 && *(int*)((byte*)rguid1 + 4) == *(int*)((byte*)rguid2 + 4) && *(int*)((byte*)rguid1 + 8) == *(int*)((byte*)rguid2 + 8) && *(int*)((byte*)rguid1 + 12) == *(int*)((byte*)rguid2 + 12))
		{
			equal = 1;
		}
		else
		{
			equal = 0;
		}
		return equal;
	}

	/// <summary>
	/// Frees the BSTR held as the wrapper's first field but does not zero the field.
	/// </summary>
	internal static unsafe void CComBstrRelease(ATL.CComBSTR* bstr)
	{
		SysFreeString(*(char**)bstr);
	}

	/// <summary>
	/// Same word-by-word comparison as InlineIsEqualGUID, but against the fixed value given by the
	/// four constant words.
	/// </summary>
	internal static unsafe int IsUnknownIid(_GUID* rguid1)
	{
		int equal;
		if (*(int*)rguid1 == 0 && *(int*)((byte*)rguid1 + 4) == 0 && *(int*)((byte*)rguid1 + 8) == 192 && *(int*)((byte*)rguid1 + 12) == 1174405120)
		{
			equal = 1;
		}
		else
		{
			equal = 0;
		}
		return equal;
	}

	internal static unsafe IUnknown* PassUnknown(IUnknown* unknown)
	{
		return unknown;
	}

	internal static unsafe void InitObjectRoot(ATL.CComObjectRootBase* root)
	{
	}

	internal static unsafe int InternalQueryInterface(void* pThis, ATL._ATL_INTMAP_ENTRY* pEntries, _GUID* iid, void** ppvObject)
	{
		return ccq(pThis, pEntries, iid, ppvObject);
	}

	/// <summary>
	/// The inner object lives 104 bytes into the stream; cdh and then dqx are applied to that same
	/// address.
	/// </summary>
	internal static unsafe void DestroyStream(ddCOM.Stream* stream)
	{
		ddCOM.Stream* inner = (ddCOM.Stream*)((byte*)stream + 104);
		cdh(inner);
		dqx((std.ba*)inner);
	}

	internal static unsafe void DestroyAdapt(ATL.ef* adapt)
	{
		dru((ATL.ek*)adapt);
	}

	internal static unsafe void DestroySafeArrayBuffer(ATL.eg* buffer)
	{
		drq((ATL.ei*)buffer);
	}

	/// <summary>
	/// Takes the source text from the inline buffer when the capacity at offset 20 is 15 or less,
	/// and otherwise from the heap pointer stored at offset 0. That text goes to cdx with the
	/// length at offset 16, matching the layout set by InitEmptyString.
	/// </summary>
	internal static unsafe std.ap* AssignString(std.ap* str, std.ap* _Right)
	{
		sbyte* text = (sbyte*)_Right;
		if ((uint)(*(int*)((byte*)_Right + 20)) > 15)
		{
			text = *(sbyte**)_Right;
		}
		return cdx(str, text, (uint)(*(int*)((byte*)_Right + 16)));
	}

	/// <summary>
	/// A null sTag reads oNode itself. A missing node yields an empty string, not null, and so does
	/// a null oNode when sTag is null.
	/// </summary>
	internal static string GetNodeText(XmlNode oNode, string sTag)
	{
		XmlNode xmlNode = ((sTag == null) ? oNode : oNode.SelectSingleNode(sTag));
		if (xmlNode == null)
		{
			return "";
		}
		return xmlNode.InnerText;
	}

	internal static BACDialogResults GetDialogResult(XmlDocument aResponse)
	{
		if (aResponse == null)
		{
			return BACDialogResults.AnswerCancel;
		}
		// A missing StatusDesc reaches GetNodeText as null and reads as an empty string, so it
		// also counts as cancel.
		if (GetNodeText(aResponse.DocumentElement.SelectSingleNode("Status/StatusDesc"), null) != "OK")
		{
			return BACDialogResults.AnswerCancel;
		}
		return BACDialogResults.AnswerOkay;
	}

	/// <summary>
	/// A document with no Status element passes. A numeric StatusCode of 0 passes, and the code
	/// -2147467260 is reported as error code 4. Without StatusCode, a Code element reading OK
	/// passes and any other text is reported as -1. Failing statuses throw BACException with the
	/// StatusDesc or Nachricht text, or a placeholder when neither exists.
	/// </summary>
	internal static void CheckStatus(XmlDocument aDocument)
	{
		XmlElement statusElement = (XmlElement)aDocument.DocumentElement.SelectSingleNode("Status");
		if (statusElement != null)
		{
			XmlElement codeElement = (XmlElement)statusElement.SelectSingleNode("StatusCode");
			ErrorCodes codeNum;
			if (codeElement != null)
			{
				// Convert.ToInt32 throws FormatException when the text is not an integer.
				int code = Convert.ToInt32(codeElement.InnerText);
				codeNum = ((code != -2147467260) ? ((ErrorCodes)code) : ((ErrorCodes)4));
				if (code == 0)
				{
					return;
				}
			}
			else
			{
				codeElement = (XmlElement)statusElement.SelectSingleNode("Code");
				if (codeElement.InnerText == "OK")
				{
					return;
				}
				codeNum = unchecked((ErrorCodes)(-1));
			}
			string text = "StatusDesc missing";
			XmlElement descriptionElement = (XmlElement)statusElement.SelectSingleNode("StatusDesc");
			if (descriptionElement == null)
			{
				descriptionElement = (XmlElement)statusElement.SelectSingleNode("Nachricht");
			}
			if (descriptionElement != null)
			{
				text = descriptionElement.InnerText;
			}
			throw new BACException(text, codeNum);
		}
	}

	/// <summary>
	/// Returns null for an empty string. Otherwise it parses with no XmlResolver, so external
	/// resources referenced by the XML are not fetched, and lets CheckStatus throw on an error
	/// status before the document is returned.
	/// </summary>
	internal static XmlDocument LoadResponse(string sXml)
	{
		if (sXml.Length == 0)
		{
			return null;
		}
		XmlDocument xmlDocument = new XmlDocument();
		xmlDocument.XmlResolver = null;
		xmlDocument.LoadXml(sXml);
		CheckStatus(xmlDocument);
		return xmlDocument;
	}

	/// <summary>
	/// Writes two uppercase hex digits per byte, starting at bytes[iOffset]; { 0x0A, 0xFF } gives
	/// "0AFF", and an iLength of 0 gives an empty string. The builder is pre-sized to twice
	/// iLength.
	/// </summary>
	internal static string BytesToHex(byte[] bytes, int iOffset, int iLength)
	{
		int index = default(int);
		StringBuilder stringBuilder = new StringBuilder((int)((uint)iLength << 1));
		index = 0;
		if (0 < iLength)
		{
			do
			{
				stringBuilder.Append($"{bytes[index + iOffset]:X2}");
				index++;
			}
			while (index < iLength);
		}
		return stringBuilder.ToString();
	}

	/// <summary>
	/// A null sValue removes an existing sTag child and returns that detached element, or null if
	/// there was none. A non-null value creates the child under oNode when it is missing, then sets
	/// its text. sTag serves as both the XPath query and the new element's name.
	/// </summary>
	internal static XmlElement SetChildText(XmlNode oNode, string sTag, string sValue)
	{
		XmlElement xmlElement = (XmlElement)oNode.SelectSingleNode(sTag);
		if (xmlElement == null && sValue != null)
		{
			xmlElement = oNode.OwnerDocument.CreateElement(sTag);
			oNode.AppendChild(xmlElement);
		}
		if (sValue == null)
		{
			if (xmlElement != null)
			{
				oNode.RemoveChild(xmlElement);
			}
		}
		else
		{
			xmlElement.InnerText = sValue;
		}
		return xmlElement;
	}

	/// <summary>
	/// Turns the raw pointer back into the GCHandle it came from and returns its target; the handle
	/// stays allocated.
	/// </summary>
	internal static unsafe BACSyntaxElements GetSyntaxElementsFromPtr(void* p)
	{
		IntPtr wrapped = new IntPtr(p);
		GCHandle handle = (GCHandle)wrapped;
		return (BACSyntaxElements)handle.Target;
	}

	/// <summary>
	/// The slot at offset 24 holds the GCHandle of the managed object; zero means none is attached
	/// yet.
	/// </summary>
	internal static unsafe int InitSyntaxElements(CBACSyntaxElements* elements)
	{
		*(int*)((byte*)elements + 24) = 0;
		return 0;
	}

	/// <summary>
	/// Frees the handle only when one is stored, then zeroes the slot, so a second call does
	/// nothing.
	/// </summary>
	internal static unsafe void FreeSyntaxElements(CBACSyntaxElements* elements)
	{
		uint value = (uint)(*(int*)((byte*)elements + 24));
		if (value != 0)
		{
			IntPtr wrapped = new IntPtr(value);
			GCHandle handle = (GCHandle)wrapped;
			handle.Free();
		}
		*(int*)((byte*)elements + 24) = 0;
	}

	/// <summary>
	/// The iterator holds one element pointer, and each element is 4 bytes.
	/// </summary>
	internal static unsafe std.er* IncrementElementIterator(std.er* iterator)
	{
		*(int*)iterator = *(int*)iterator + 4;
		return iterator;
	}

	internal static unsafe ddCOM.eu* DereferenceElementIterator(std.er* iterator)
	{
		return *(ddCOM.eu**)iterator;
	}

	/// <summary>
	/// The byte difference divided by 4 gives the element count; for example, 0x1010 minus 0x1000
	/// is 16 bytes, or 4 elements.
	/// </summary>
	internal static unsafe int ElementIteratorDistance(std.ev* iterator, std.ev* _Right)
	{
		return *(int*)iterator - *(int*)_Right >> 2;
	}

	/// <summary>
	/// The vector keeps begin at offset 0, end at offset 4 and end of storage at offset 8. Each
	/// element is passed to dsm, then end is reset to begin; the storage itself is kept.
	/// </summary>
	internal static unsafe void ClearElementVector(std.ex* vector)
	{
		ddCOM.eu* first = *(ddCOM.eu**)vector;
		ddCOM.eu* last = *(ddCOM.eu**)((byte*)vector + 4);
		if (first != last)
		{
			for (ddCOM.eu* current = first; current != last; current = (ddCOM.eu*)((byte*)current + 4))
			{
				dsm(current);
			}
			*(int*)((byte*)vector + 4) = *(int*)vector;
		}
	}

	internal static unsafe void DestroySyntaxElement(CBACSyntaxElement* element)
	{
		dsf((ATL.dv*)((byte*)element + 8));
	}

	/// <summary>
	/// Applies dsm to each 4-byte element in [_First, _Last); the allocator is not used.
	/// </summary>
	internal static unsafe void DestroyElementRange(ddCOM.eu* _First, ddCOM.eu* _Last, std.ey* _Al)
	{
		if (_First != _Last)
		{
			do
			{
				dsm(_First);
				_First = (ddCOM.eu*)((byte*)_First + 4);
			}
			while (_First != _Last);
		}
	}

	/// <summary>
	/// When there is spare capacity (end differs from end of storage), dsn builds the element at
	/// end and end moves forward 4 bytes; the returned pointer is the new element. end is read
	/// again after dsn before it is advanced. A full vector goes to cfp instead.
	/// </summary>
	internal static unsafe ddCOM.eu* AppendElement(std.ex* vector, ddCOM.eu* element)
	{
		ddCOM.eu** last = (ddCOM.eu**)((byte*)vector + 4);
		uint position = (uint)(*(int*)last);
		if ((int)position != *(int*)((byte*)vector + 8))
		{
			dsn((ddCOM.eu*)position, element);
			position = (uint)(*(int*)last);
			int result = (int)position;
			*(int*)last = (int)(position + 4);
			return (ddCOM.eu*)result;
		}
		return cfp(vector, position, element);
	}

	/// <summary>
	/// Same as AppendElement, except that a full vector goes to cfq.
	/// </summary>
	internal static unsafe ddCOM.eu* AppendElementCopy(std.ex* vector, ddCOM.eu* element)
	{
		ddCOM.eu** last = (ddCOM.eu**)((byte*)vector + 4);
		uint position = (uint)(*(int*)last);
		if ((int)position != *(int*)((byte*)vector + 8))
		{
			dsn((ddCOM.eu*)position, element);
			position = (uint)(*(int*)last);
			int result = (int)position;
			*(int*)last = (int)(position + 4);
			return (ddCOM.eu*)result;
		}
		return cfq(vector, position, element);
	}

	/// <summary>
	/// PassUnknown returns its argument unchanged, so this returns enumerator as given.
	/// </summary>
	internal static unsafe IEnumVARIANT* PassEnumVariant(IEnumVARIANT* enumerator)
	{
		IUnknown* unknown = (IUnknown*)enumerator;
		PassUnknown(unknown);
		return enumerator;
	}

	/// <summary>
	/// Capacity in elements is (end of storage - begin) / 4. It grows by half, or to _Newsize if
	/// that is larger. Example: capacity 10 gives 15, so a request for 12 gets 15 and a request for
	/// 20 gets 20. When 1.5 times the capacity would pass 0x3FFFFFFF elements, that cap is returned
	/// regardless of _Newsize.
	/// </summary>
	internal static unsafe uint CalculateElementGrowth(std.ex* vector, uint _Newsize)
	{
		uint capacity = (uint)(*(int*)((byte*)vector + 8) - *(int*)vector >> 2);
		uint half = capacity >> 1;
		uint result;
		if (capacity <= 1073741823 - half)
		{
			uint grown = half + capacity;
			result = ((grown >= _Newsize) ? grown : _Newsize);
		}
		else
		{
			result = 1073741823u;
		}
		return result;
	}

	/// <summary>
	/// Both construct variants just call dsn; the allocator is ignored.
	/// </summary>
	internal static unsafe void ConstructElement(std.ey* allocator, ddCOM.eu* _Ptr, ddCOM.eu* source)
	{
		dsn(_Ptr, source);
	}

	internal static unsafe void ConstructElementCopy(std.ey* allocator, ddCOM.eu* _Ptr, ddCOM.eu* source)
	{
		dsn(_Ptr, source);
	}

	/// <summary>
	/// The buffer's first two words are the start and end of the range to release, and each element
	/// in it goes to dsm.
	/// </summary>
	internal static unsafe void DestroyElementBuffer(std.fd* buffer)
	{
		ddCOM.eu* last = *(ddCOM.eu**)((byte*)buffer + 4);
		ddCOM.eu* current = *(ddCOM.eu**)buffer;
		if (current != last)
		{
			do
			{
				dsm(current);
				current = (ddCOM.eu*)((byte*)current + 4);
			}
			while (current != last);
		}
	}

	/// <summary>
	/// Counts above 0x3FFFFFFF are passed to cag first, because count * 4 would overflow 32 bits.
	/// Sizes of 4096 bytes or more, such as 1024 elements, use AllocateAligned; a zero count
	/// returns null.
	/// </summary>
	internal static unsafe ddCOM.eu* AllocateElements(std.ey* allocator, uint _Count)
	{
		if (_Count > 1073741823)
		{
			cag();
		}
		uint size = _Count * 4;
		void* result;
		if (size >= 4096)
		{
			result = AllocateAligned(size);
		}
		else if (size != 0)
		{
			result = @new(size);
		}
		else
		{
			result = null;
		}
		return (ddCOM.eu*)result;
	}

	/// <summary>
	/// Same handle-slot scheme as the syntax elements, here at offset 12.
	/// </summary>
	internal static unsafe int InitSyntaxSegment(CBACSyntaxSegment* segment)
	{
		*(int*)((byte*)segment + 12) = 0;
		return 0;
	}

	internal static unsafe void FreeSyntaxSegment(CBACSyntaxSegment* segment)
	{
		uint value = (uint)(*(int*)((byte*)segment + 12));
		if (value != 0)
		{
			IntPtr wrapped = new IntPtr(value);
			GCHandle handle = (GCHandle)wrapped;
			handle.Free();
		}
		*(int*)((byte*)segment + 12) = 0;
	}

	internal static unsafe DDBAC.Net.BACSyntaxSegment GetSyntaxSegmentFromPtr(void* p)
	{
		IntPtr wrapped = new IntPtr(p);
		GCHandle handle = (GCHandle)wrapped;
		return (DDBAC.Net.BACSyntaxSegment)handle.Target;
	}

	/// <summary>
	/// Matches a requested assembly by its bare name, or by that name followed by a comma as in a
	/// full display name, and returns the assembly InitResolver stored. Unmatched names return
	/// null.
	/// </summary>
	internal static Assembly ResolveHandler(object Sender, ResolveEventArgs args)
	{
		if (args.Name == "DDBAC.Net.UI" || args.Name.StartsWith("DDBAC.Net.UI,"))
		{
			return Resolver.ddbacNetUIDll;
		}
		if (args.Name == "DDBAC.Net" || args.Name.StartsWith("DDBAC.Net,"))
		{
			return Resolver.ddbacNetDll;
		}
		if (args.Name == "DDBAC.Net.Ebics" || args.Name.StartsWith("DDBAC.Net.Ebics,"))
		{
			return Resolver.ddbacEbicsDll;
		}
		if (args.Name == "DDBAC.Xs2a.Net" || args.Name.StartsWith("DDBAC.Xs2a.Net,"))
		{
			return Resolver.ddbacNetXs2aDll;
		}
		if (args.Name == "DDBAC.Net.Services" || args.Name.StartsWith("DDBAC.Net.Services,"))
		{
			return Resolver.ddbacNetServicesDll;
		}
		if (args.Name == "BouncyCastle" || args.Name.StartsWith("BouncyCastle.Cryptography,"))
		{
			return Resolver.ddbacBouncyCastleDll;
		}
		// Satellite resource requests for the main library are declined explicitly.
		if (args.Name.StartsWith("DDBAC.Net.resources"))
		{
			return null;
		}
		// Matched by prefix only, so any name starting with Newtonsoft.Json gets the same
		// assembly.
		if (args.Name.StartsWith("Newtonsoft.Json"))
		{
			return Resolver.newtonsoftNetDll;
		}
		return null;
	}

	/// <summary>
	/// ddbacNetDll serves as the done flag: once it is set, later calls neither reload the
	/// assemblies nor add the handler again. The handler is subscribed before the cgl loads, and
	/// each Resolver field is filled by cgl with its own numeric id.
	/// </summary>
	internal static void InitResolver()
	{
		if (Resolver.ddbacNetDll == null)
		{
			AppDomain.CurrentDomain.AssemblyResolve += ResolveHandler;
			Resolver.ddbacNetDll = cgl(1000);
			Resolver.ddbacNetServicesDll = cgl(1003);
			Resolver.ddbacNetXs2aDll = cgl(1004);
			Resolver.ddbacNetUIDll = cgl(1002);
			Resolver.newtonsoftNetDll = cgl(1001);
			Resolver.ddbacBouncyCastleDll = cgl(1005);
			Resolver.ddbacEbicsDll = cgl(1006);
		}
	}

	/// <summary>
	/// A null pointer maps to null, whereas BstrToString maps a null BSTR to an empty string.
	/// </summary>
	internal static unsafe string PtrToString(sbyte* psz)
	{
		if (psz == null)
		{
			return null;
		}
		return Marshal.PtrToStringAnsi(new IntPtr(psz));
	}

	internal static unsafe string BstrToString(char* bstr)
	{
		if (bstr == null)
		{
			return "";
		}
		return Marshal.PtrToStringBSTR(new IntPtr(bstr));
	}

	/// <summary>
	/// The BSTR comes from Marshal.StringToBSTR and must later be freed with SysFreeString or
	/// Marshal.FreeBSTR; null input gives a null pointer.
	/// </summary>
	internal static unsafe char* StringToBstr(string s)
	{
		IntPtr intPtr = default(IntPtr);
		char* result;
		if (s == null)
		{
			result = null;
		}
		else
		{
			intPtr = Marshal.StringToBSTR(s);
			result = (char*)intPtr.ToPointer();
		}
		return result;
	}

	internal static unsafe int InitAccount(CBACAccount* account)
	{
		*(int*)((byte*)account + 12) = 0;
		return 0;
	}

	internal static unsafe void FreeAccount(CBACAccount* account)
	{
		uint value = (uint)(*(int*)((byte*)account + 12));
		if (value != 0)
		{
			IntPtr wrapped = new IntPtr(value);
			GCHandle handle = (GCHandle)wrapped;
			handle.Free();
		}
		*(int*)((byte*)account + 12) = 0;
	}

	/// <summary>
	/// On first access, creates an empty BACAccount, stores a new GCHandle to it at offset 12 and
	/// returns it. Later calls return the same object until FreeAccount releases the handle.
	/// </summary>
	internal static unsafe BACAccount GetAccountFromPtr(CBACAccount* p)
	{
		IntPtr intPtr;
		GCHandle handle;
		if (*(int*)((byte*)p + 12) == 0)
		{
			BACAccount wrapped = new BACAccount();
			intPtr = (IntPtr)GCHandle.Alloc(wrapped);
			*(int*)((byte*)p + 12) = (int)intPtr.ToPointer();
		}
		intPtr = new IntPtr(*(int*)((byte*)p + 12));
		handle = (GCHandle)intPtr;
		return (BACAccount)handle.Target;
	}

	/// <summary>
	/// A null interface pointer gives null; otherwise the interface pointer is treated as the
	/// wrapper struct itself.
	/// </summary>
	internal static unsafe BACAccount GetAccount(IBACAccount* piAccount)
	{
		if (piAccount == null)
		{
			return null;
		}
		return GetAccountFromPtr((CBACAccount*)piAccount);
	}

	/// <summary>
	/// Handle slot at offset 64.
	/// </summary>
	internal static unsafe int InitAccountData(CBACAccountData* accountData)
	{
		*(int*)((byte*)accountData + 64) = 0;
		return 0;
	}

	internal static unsafe void FreeAccountData(CBACAccountData* accountData)
	{
		uint value = (uint)(*(int*)((byte*)accountData + 64));
		if (value != 0)
		{
			IntPtr wrapped = new IntPtr(value);
			GCHandle handle = (GCHandle)wrapped;
			handle.Free();
		}
		*(int*)((byte*)accountData + 64) = 0;
	}

	/// <summary>
	/// Unlike GetAccountFromPtr, this creates nothing on demand; the slot must already hold a
	/// handle.
	/// </summary>
	internal static unsafe BACAccountData GetAccountDataFromPtr(CBACAccountData* p)
	{
		IntPtr wrapped = new IntPtr(*(int*)((byte*)p + 64));
		GCHandle handle = (GCHandle)wrapped;
		return (BACAccountData)handle.Target;
	}

	/// <summary>
	/// Only zeroes the handle slot at offset 24; no managed object is created here.
	/// </summary>
	internal static unsafe int InitAccounts(CBACAccounts* accounts)
	{
		*(int*)((byte*)accounts + 24) = 0;
		return 0;
	}

	/// <summary>
	/// The entry-vector helpers repeat the element-vector ones, with dtq as the per-entry cleanup,
	/// dtr as the in-place constructor and cjc for the full-vector case.
	/// </summary>
	internal static unsafe void ClearEntryVector(std.hs* vector)
	{
		ddCOM.hp* first = *(ddCOM.hp**)vector;
		ddCOM.hp* last = *(ddCOM.hp**)((byte*)vector + 4);
		if (first != last)
		{
			for (ddCOM.hp* current = first; current != last; current = (ddCOM.hp*)((byte*)current + 4))
			{
				dtq(current);
			}
			*(int*)((byte*)vector + 4) = *(int*)vector;
		}
	}

	internal static unsafe void DestroyEntryRange(ddCOM.hp* _First, ddCOM.hp* _Last, std.ht* _Al)
	{
		if (_First != _Last)
		{
			do
			{
				dtq(_First);
				_First = (ddCOM.hp*)((byte*)_First + 4);
			}
			while (_First != _Last);
		}
	}

	internal static unsafe ddCOM.hp* AppendEntry(std.hs* vector, ddCOM.hp* entry)
	{
		ddCOM.hp** last = (ddCOM.hp**)((byte*)vector + 4);
		uint position = (uint)(*(int*)last);
		if ((int)position != *(int*)((byte*)vector + 8))
		{
			dtr((ddCOM.hp*)position, entry);
			position = (uint)(*(int*)last);
			int result = (int)position;
			*(int*)last = (int)(position + 4);
			return (ddCOM.hp*)result;
		}
		return cjc(vector, position, entry);
	}

	/// <summary>
	/// The entry sits 4 bytes into the node.
	/// </summary>
	internal static unsafe void DestroyEntryNode(std.hv* node)
	{
		dtq((ddCOM.hp*)((byte*)node + 4));
	}

	internal static unsafe std.hm* IncrementEntryIterator(std.hm* iterator)
	{
		*(int*)iterator = *(int*)iterator + 4;
		return iterator;
	}

	internal static unsafe ddCOM.hp* DereferenceEntryIterator(std.hm* iterator)
	{
		return *(ddCOM.hp**)iterator;
	}

	internal static unsafe int EntryIteratorDistance(std.ho* iterator, std.ho* _Right)
	{
		return *(int*)iterator - *(int*)_Right >> 2;
	}

	internal static unsafe void ConstructEntry(std.ht* allocator, ddCOM.hp* _Ptr, ddCOM.hp* source)
	{
		dtr(_Ptr, source);
	}

	/// <summary>
	/// Same growth rule and cap as CalculateElementGrowth.
	/// </summary>
	internal static unsafe uint CalculateEntryGrowth(std.hs* vector, uint _Newsize)
	{
		uint capacity = (uint)(*(int*)((byte*)vector + 8) - *(int*)vector >> 2);
		uint half = capacity >> 1;
		uint result;
		if (capacity <= 1073741823 - half)
		{
			uint grown = half + capacity;
			result = ((grown >= _Newsize) ? grown : _Newsize);
		}
		else
		{
			result = 1073741823u;
		}
		return result;
	}

	internal static unsafe void DestroyEntryBuffer(std.hw* buffer)
	{
		ddCOM.hp* last = *(ddCOM.hp**)((byte*)buffer + 4);
		ddCOM.hp* current = *(ddCOM.hp**)buffer;
		if (current != last)
		{
			do
			{
				dtq(current);
				current = (ddCOM.hp*)((byte*)current + 4);
			}
			while (current != last);
		}
	}

	/// <summary>
	/// Same size rules as AllocateElements.
	/// </summary>
	internal static unsafe ddCOM.hp* AllocateEntries(std.ht* allocator, uint _Count)
	{
		if (_Count > 1073741823)
		{
			cag();
		}
		uint size = _Count * 4;
		void* result;
		if (size >= 4096)
		{
			result = AllocateAligned(size);
		}
		else if (size != 0)
		{
			result = @new(size);
		}
		else
		{
			result = null;
		}
		return (ddCOM.hp*)result;
	}

	internal static unsafe void @delete(void* pointer, void* place, c.__clr_placement_new_t tag)
	{
	}

	/// <summary>
	/// Handle slot at offset 64, as in the account data.
	/// </summary>
	internal static unsafe int InitBankData(CBACBankData* bankData)
	{
		*(int*)((byte*)bankData + 64) = 0;
		return 0;
	}

	internal static unsafe void FreeBankData(CBACBankData* bankData)
	{
		uint value = (uint)(*(int*)((byte*)bankData + 64));
		if (value != 0)
		{
			IntPtr wrapped = new IntPtr(value);
			GCHandle handle = (GCHandle)wrapped;
			handle.Free();
		}
		*(int*)((byte*)bankData + 64) = 0;
	}

	internal static unsafe BACBankData GetBankDataFromPtr(CBACBankData* p)
	{
		IntPtr wrapped = new IntPtr(*(int*)((byte*)p + 64));
		GCHandle handle = (GCHandle)wrapped;
		return (BACBankData)handle.Target;
	}

	/// <summary>
	/// Unlike most Init methods, this creates the managed BACBanking eagerly and stores its handle
	/// at offset 12, then calls InitDialogDataProvider.
	/// </summary>
	internal static unsafe int InitBanking(CBACBanking* banking)
	{
		*(int*)((byte*)banking + 12) = (int)((IntPtr)GCHandle.Alloc(new BACBanking())).ToPointer();
		InitDialogDataProvider();
		return 0;
	}

	internal static unsafe void FreeBanking(CBACBanking* banking)
	{
		uint value = (uint)(*(int*)((byte*)banking + 12));
		if (value != 0)
		{
			IntPtr wrapped = new IntPtr(value);
			GCHandle handle = (GCHandle)wrapped;
			handle.Free();
		}
		*(int*)((byte*)banking + 12) = 0;
	}

	/// <summary>
	/// Takes the stored handle value itself, not the wrapper struct that GetAccountFromPtr takes.
	/// </summary>
	internal static unsafe BACBanking GetBankingFromPtr(void* p)
	{
		IntPtr wrapped = new IntPtr(p);
		GCHandle handle = (GCHandle)wrapped;
		return (BACBanking)handle.Target;
	}

	/// <summary>
	/// Creates the BlzInfo object eagerly, as InitBanking does, but without the dialog provider
	/// call.
	/// </summary>
	internal static unsafe int InitBlzInfo(CBACBlzInfo* blzInfo)
	{
		*(int*)((byte*)blzInfo + 12) = (int)((IntPtr)GCHandle.Alloc(new BlzInfo())).ToPointer();
		return 0;
	}

	internal static unsafe void FreeBlzInfo(CBACBlzInfo* blzInfo)
	{
		uint value = (uint)(*(int*)((byte*)blzInfo + 12));
		if (value != 0)
		{
			IntPtr wrapped = new IntPtr(value);
			GCHandle handle = (GCHandle)wrapped;
			handle.Free();
		}
		*(int*)((byte*)blzInfo + 12) = 0;
	}

	internal static unsafe BlzInfo GetBlzInfoFromPtr(void* p)
	{
		IntPtr wrapped = new IntPtr(p);
		GCHandle handle = (GCHandle)wrapped;
		return (BlzInfo)handle.Target;
	}

	/// <summary>
	/// Calls InitDialogDataProvider and leaves the handle slot empty; GetContactFromPtr fills it on
	/// first use.
	/// </summary>
	internal static unsafe int InitContact(CBACContact* contact)
	{
		InitDialogDataProvider();
		*(int*)((byte*)contact + 12) = 0;
		return 0;
	}

	internal static unsafe void FreeContact(CBACContact* contact)
	{
		uint value = (uint)(*(int*)((byte*)contact + 12));
		if (value != 0)
		{
			IntPtr wrapped = new IntPtr(value);
			GCHandle handle = (GCHandle)wrapped;
			handle.Free();
		}
		*(int*)((byte*)contact + 12) = 0;
	}

	/// <summary>
	/// On first access, creates a BACContact from "280" and two empty strings and stores its handle
	/// at offset 12; later calls return that same object.
	/// </summary>
	internal static unsafe BACContact GetContactFromPtr(CBACContact* p)
	{
		if (*(int*)((byte*)p + 12) == 0)
		{
			string text = "";
			BACContact wrapped = new BACContact("280", text, text);
			*(int*)((byte*)p + 12) = (int)((IntPtr)GCHandle.Alloc(wrapped)).ToPointer();
		}
		IntPtr pointer = new IntPtr(*(int*)((byte*)p + 12));
		GCHandle handle = (GCHandle)pointer;
		return (BACContact)handle.Target;
	}

	/// <summary>
	/// Creates the BACContacts object eagerly, with its handle at offset 24.
	/// </summary>
	internal static unsafe int InitContacts(CBACContacts* contacts)
	{
		*(int*)((byte*)contacts + 24) = (int)((IntPtr)GCHandle.Alloc(new BACContacts())).ToPointer();
		return 0;
	}

	internal static unsafe BACContacts GetCContactsFromPtr(void* p)
	{
		IntPtr wrapped = new IntPtr(p);
		GCHandle handle = (GCHandle)wrapped;
		return (BACContacts)handle.Target;
	}

	/// <summary>
	/// The record-vector helpers follow the same pattern, with duj as the per-record cleanup.
	/// </summary>
	internal static unsafe void ClearRecordVector(std.im* vector)
	{
		ddCOM.ik* first = *(ddCOM.ik**)vector;
		ddCOM.ik* last = *(ddCOM.ik**)((byte*)vector + 4);
		if (first != last)
		{
			for (ddCOM.ik* current = first; current != last; current = (ddCOM.ik*)((byte*)current + 4))
			{
				duj(current);
			}
			*(int*)((byte*)vector + 4) = *(int*)vector;
		}
	}

	internal static unsafe void DestroyRecordRange(ddCOM.ik* _First, ddCOM.ik* _Last, std.ip* _Al)
	{
		if (_First != _Last)
		{
			do
			{
				duj(_First);
				_First = (ddCOM.ik*)((byte*)_First + 4);
			}
			while (_First != _Last);
		}
	}
}
