/*
 * Declares static P/Invoke entry points into the native fade25D.dll, all using the C calling
 * convention and ANSI strings. The functions fall into two groups, prefixed CF and Tr, and none of
 * them takes a handle or context argument. Any points, indices, segments or results they work on
 * must therefore be held inside the native library between calls. Results come back as a Status
 * code, as a plain double or int, or through ref double parameters that are filled per vertex.
 */
using System.Runtime.InteropServices;

namespace Fade25DNet
{
    /// <summary>
    /// Status is int-backed, so a native int return converts directly. A native code outside 0–2
    /// arrives as an unnamed Status value rather than throwing, so a check against SUCCESS alone
    /// treats every other value as non-success.
    /// </summary>
    public enum Status : int
    {
        SUCCESS = 0,
        BAD_PARAM = 1,
        FAIL = 2
    };

    /// <summary>
    /// The class has only static extern methods and no fields, so it is never instantiated.
    /// fade25D.dll is loaded on the first call to any of these methods, and a missing library
    /// surfaces at that call as a DllNotFoundException.
    /// </summary>
    public class Fade25DNet
    {
        /// <summary>
        /// ExactSpelling = true makes the runtime look up each export exactly as written, with no A
        /// or W suffixed variants tried. Cdecl has the caller clean up the stack, which must match
        /// how the DLL exports these functions.
        /// </summary>
        [DllImport("fade25D.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern Status CFCreate();

        /// <summary>
        /// Each string is marshalled as a null-terminated ANSI char pointer, and a null string
        /// passes a null pointer. Characters outside the current ANSI code page cannot be
        /// represented exactly.
        /// </summary>
        [DllImport("fade25D.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern Status CFCalcVolumeEX(
            [MarshalAs(UnmanagedType.LPStr)] string vtxTerrainName,
            [MarshalAs(UnmanagedType.LPStr)] string idxTerrainName,
            [MarshalAs(UnmanagedType.LPStr)] string vtxProjectName,
            [MarshalAs(UnmanagedType.LPStr)] string idxProjectName);

        [DllImport("fade25D.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern Status CFCalcVolume(
            [MarshalAs(UnmanagedType.LPStr)] string csDetailFilePath);

        /// <summary>
        /// The coordinates are passed by value as 8-byte doubles. With no handle or return value,
        /// the point can only go into state held by the native library.
        /// </summary>
        [DllImport("fade25D.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern void CFSetPoint(
            double dX,
            double dY,
            double dZ);

        [DllImport("fade25D.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern void CFProjectSetPoint(
            double dX,
            double dY,
            double dZ);

        [DllImport("fade25D.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern void CFSetIndex(
            int nIndex);

        [DllImport("fade25D.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern void CFProjectSetIndex(
            int nIndex);

        [DllImport("fade25D.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern double CFGetCut();

        [DllImport("fade25D.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern double CFGetFill();

        [DllImport("fade25D.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern double CFGetArea2D();

        [DllImport("fade25D.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern double CFGetBeforeArea2D();

        [DllImport("fade25D.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern double CFGetAfterArea2D();

        [DllImport("fade25D.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int CFGetFillTrianglesCount();

        /// <summary>
        /// Each ref double passes the address of the caller's variable, so the native side writes
        /// the vertex coordinates straight into it. C# requires these variables to be assigned
        /// before the call. The int result is passed back unchanged.
        /// </summary>
        [DllImport("fade25D.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int CFGetVtxFillTriangleAt(
            int nTrng,
            int nVtx,
            ref double dX,
            ref double dY,
            ref double dZ);

        [DllImport("fade25D.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int CFGetCutTrianglesCount();

        [DllImport("fade25D.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int CFGetVtxCutTriangleAt(
            int nTrng,
            int nVtx,
            ref double dX,
            ref double dY,
            ref double dZ);

        [DllImport("fade25D.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern Status TrCreate();

        [DllImport("fade25D.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern Status TrDispose();

        [DllImport("fade25D.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern void TrSetPoint(
            double dX,
            double dY,
            double dZ);

        /// <summary>
        /// Takes two 3D points by value, as X, Y, Z of the first point followed by X, Y, Z of the
        /// second.
        /// </summary>
        [DllImport("fade25D.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern void TrSetVincleSeg(
            double dXs,
            double dYs,
            double dZs,
            double dXe,
            double dYe,
            double dZe);

        [DllImport("fade25D.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern void TrSetBorderSeg(
            double dXs,
            double dYs,
            double dZs,
            double dXe,
            double dYe,
            double dZe);

        [DllImport("fade25D.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern void TrSetHoleSeg(
            double dXs,
            double dYs,
            double dZs,
            double dXe,
            double dYe,
            double dZe);

        [DllImport("fade25D.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern void TrAddHoleSeg();

        [DllImport("fade25D.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern Status TrTriangulate();

        [DllImport("fade25D.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int TrGetTrianglesCount();

        /// <summary>
        /// Works the same way as the CF vertex getters: the coordinates are written through the
        /// three ref doubles.
        /// </summary>
        [DllImport("fade25D.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int TrGetVtxTriangleAt(
            int nTrng,
            int nVtx,
            ref double dX,
            ref double dY,
            ref double dZ);

        /// <summary>
        /// With no MarshalAs attribute, the bool parameter is marshalled as a 4-byte Win32 BOOL, so
        /// true arrives as 1 and false as 0.
        /// </summary>
        [DllImport("fade25D.dll", ExactSpelling = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int TrSetGenerateMesh(bool bGenerateMesh);
    }
}
