using System.Runtime.InteropServices;

namespace AjudaGuiada;

/// <summary>Valor interoperável de uma mensagem do Windows.</summary>
[StructLayout(LayoutKind.Sequential)]
public struct MSG {
    /// <summary>
    /// Field order and sizes mirror the native message structure and must not be rearranged.
    /// </summary>
    public IntPtr Window;
    public uint Message;
    public IntPtr WParam;
    public IntPtr LParam;
    public uint Time;
    public int X;
    public int Y;
    public uint Private;
}
