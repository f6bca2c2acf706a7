/*
 * Declares a COM-visible, IUnknown-based interface through which native callers query an element's
 * provider options, pattern providers, property values and host provider.
 */
using System.Runtime.InteropServices;

namespace AjudaGuiada;

[ComVisible(true), Guid("d6dd68d1-86fd-4332-8666-9abedea2d24c"),
 InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface IRawElementProviderSimple {
    int ProviderOptions { get; }
    [return: MarshalAs(UnmanagedType.IUnknown)]
    object? GetPatternProvider(int patternId);
    /// <summary>
    /// Struct marshaling returns the object as a VARIANT.
    /// </summary>
    [return: MarshalAs(UnmanagedType.Struct)]
    object? GetPropertyValue(int propertyId);
    IRawElementProviderSimple? HostRawElementProvider {
        [return: MarshalAs(UnmanagedType.Interface)]
        get;
    }
}
