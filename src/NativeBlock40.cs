/*
 * Opaque 40-byte sequential block; only its size is defined.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 40), UnsafeValueType, NativeCppClass]
internal struct NativeBlock40
{
  private long storage;
}
