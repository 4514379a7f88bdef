/*
 * Shared enums for the AutomationUtil code, plus cut-down local declarations of Office COM types:
 * the MsoTriState values and two Excel interfaces that expose only Borders.ColorIndex and
 * Font.Bold, Color and ColorIndex. Both interfaces are dispatch-only, so each property read or
 * write goes through IDispatch by the DispId on its accessor, and values travel as VARIANTs typed
 * object. Nothing here holds state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using System.Security.Principal;
using System.Security;

namespace AutomationUtil
{
    /// <summary>
    /// 访问文件所用的协议类型
    /// </summary>
    public enum UrlAccessProtocol
    {
        FTP,
        NetworkDrive,
        Local,
        None
    }

    /// <summary>
    /// Marked [Flags] so values combine bitwise; for example SLGP_SHORTPATH | SLGP_RAWPATH is 0x5,
    /// and ToString then lists both names.
    /// </summary>
    [Flags]
    public enum SLGP_FLAGS
    {
        /// <summary>Retrieves the standard short (8.3 format) file name </summary>
        SLGP_SHORTPATH = 0x1,
        /// <summary>Retrieves the Universal Naming Convention (UNC) path name of the file </summary>
        SLGP_UNCPRIORITY = 0x2,
        /// <summary>Retrieves the raw path name. A raw path is something that might not exist and may include environment variables that need to be expanded </summary>
        SLGP_RAWPATH = 0x4
    }
}

namespace Microsoft.Office.Core
{
    /// <summary>
    /// msoTrue uses COM's boolean convention, where true is -1, while msoCTrue keeps the C-style 1,
    /// so a C# bool cast to int does not equal msoTrue.
    /// </summary>
    [TypeIdentifier("2df8d04c-5bfa-101b-bde5-00aa0044de52", "Microsoft.Office.Core.MsoTriState")]
    public enum MsoTriState
    {
        msoTrue = -1,
        msoFalse = 0,
        msoCTrue = 1,
        msoTriStateToggle = -3,
        msoTriStateMixed = -2,
    }
}

#region Excel Borders partial define

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Only ColorIndex is declared. Because the interface is IDispatch-based, the property is
    /// reached by dispatch id 97 on the Excel object rather than by vtable slot, so leaving out the
    /// other Borders members does not move it.
    /// </summary>
    [ComImport]
    [DefaultMember("_Default")]
    [Guid("00020855-0000-0000-C000-000000000046")]
    [TypeIdentifier()]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Borders : IEnumerable
    {
        object ColorIndex
        {
            // Marshalled as a VARIANT (UnmanagedType.Struct), so a value such as an int index is
            // boxed into object when set.
            [DispId(97)]
            [return: MarshalAs(UnmanagedType.Struct)]
            [MethodImpl(MethodImplOptions.PreserveSig)]
            get;

            [MethodImpl(MethodImplOptions.PreserveSig)]
            [param: MarshalAs(UnmanagedType.Struct)]
            [param: In]
            [DispId(97)]
            set;
        }
    }
}
#endregion

#region Excel Font partial define

namespace Microsoft.Office.Interop.Excel
{
    [ComImport]
    [TypeIdentifier]
    [Guid("0002084D-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Font
    {
        object Bold
        {
            [DispId(96)]
            [return: MarshalAs(UnmanagedType.Struct)]
            [MethodImpl(MethodImplOptions.PreserveSig)]
            get;

            [MethodImpl(MethodImplOptions.PreserveSig)]
            [param: MarshalAs(UnmanagedType.Struct)]
            [param: In]
            [DispId(96)]
            set;
        }

        /// <summary>
        /// Color and ColorIndex are separate dispatch ids (99 and 97) on the same Font object.
        /// </summary>
        object Color
        {
            [return: MarshalAs(UnmanagedType.Struct)]
            [MethodImpl(MethodImplOptions.PreserveSig)]
            [DispId(99)]
            get;

            [MethodImpl(MethodImplOptions.PreserveSig)]
            [param: MarshalAs(UnmanagedType.Struct)]
            [param: In]
            [DispId(99)]
            set;
        }

        object ColorIndex
        {
            [return: MarshalAs(UnmanagedType.Struct)]
            [MethodImpl(MethodImplOptions.PreserveSig)]
            [DispId(97)]
            get;

            [MethodImpl(MethodImplOptions.PreserveSig)]
            [param: MarshalAs(UnmanagedType.Struct)]
            [param: In]
            [DispId(97)]
            set;
        }
    }
}
#endregion
