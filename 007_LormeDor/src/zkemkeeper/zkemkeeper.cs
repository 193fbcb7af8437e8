/*
 * Declares the delegate types for attendance-transaction events raised by a COM component. One
 * takes the enroll number as an integer; the other takes it as a BSTR string and adds a work code.
 * Both pass the event time as separate year, month, day, hour, minute and second integers.
 */
namespace zkemkeeper {
    
    
    /// <summary>
    /// The TypeIdentifier GUID and name let the runtime match this local delegate with the type of
    /// the same name in the COM type library, so the runtime treats the two as one type.
    /// </summary>
    [global::System.Runtime.InteropServices.TypeIdentifierAttribute("fe9ded34-e159-408e-8490-b720a5e632c7", "zkemkeeper._IZKEMEvents_OnAttTransactionEventHandler")]
    public delegate void _IZKEMEvents_OnAttTransactionEventHandler([System.Runtime.InteropServices.InAttribute()] int EnrollNumber, [System.Runtime.InteropServices.InAttribute()] int IsInValid, [System.Runtime.InteropServices.InAttribute()] int AttState, [System.Runtime.InteropServices.InAttribute()] int VerifyMethod, [System.Runtime.InteropServices.InAttribute()] int Year, [System.Runtime.InteropServices.InAttribute()] int Month, [System.Runtime.InteropServices.InAttribute()] int Day, [System.Runtime.InteropServices.InAttribute()] int Hour, [System.Runtime.InteropServices.InAttribute()] int Minute, [System.Runtime.InteropServices.InAttribute()] int Second);
    
    /// <summary>
    /// Unlike the handler above, this one marshals EnrollNumber from a BSTR into a .NET string, and
    /// WorkCode comes after the time fields.
    /// </summary>
    [global::System.Runtime.InteropServices.TypeIdentifierAttribute("fe9ded34-e159-408e-8490-b720a5e632c7", "zkemkeeper._IZKEMEvents_OnAttTransactionExEventHandler")]
    public delegate void _IZKEMEvents_OnAttTransactionExEventHandler([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string EnrollNumber, [System.Runtime.InteropServices.InAttribute()] int IsInValid, [System.Runtime.InteropServices.InAttribute()] int AttState, [System.Runtime.InteropServices.InAttribute()] int VerifyMethod, [System.Runtime.InteropServices.InAttribute()] int Year, [System.Runtime.InteropServices.InAttribute()] int Month, [System.Runtime.InteropServices.InAttribute()] int Day, [System.Runtime.InteropServices.InAttribute()] int Hour, [System.Runtime.InteropServices.InAttribute()] int Minute, [System.Runtime.InteropServices.InAttribute()] int Second, [System.Runtime.InteropServices.InAttribute()] int WorkCode);
}
