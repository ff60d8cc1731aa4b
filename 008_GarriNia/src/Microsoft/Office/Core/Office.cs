/*
 * Declares the COM interop types an Office add-in uses to build its ribbon and custom task panes.
 * The host passes an ICTPFactory to ICustomTaskPaneConsumer.CTPFactoryAvailable. CreateCTP then
 * returns a CustomTaskPane whose visibility, width, dock position and content the add-in controls.
 * IRibbonExtensibility supplies the ribbon XML, and IRibbonUI switches tabs and refreshes the
 * ribbon. Calls reach the host by vtable slot, so member order and the gap methods must stay as
 * declared.
 */
namespace Microsoft.Office.Core
{
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System;

    /// <summary>
    /// The Guid must equal the host's interface ID, because TypeIdentifier makes this local
    /// declaration stand in for the Office type with that ID.
    /// </summary>
    [Guid("000C033D-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    [ComImport]
    public interface ICTPFactory
    {
        /// <summary>
        /// CTPAxID names the ActiveX control that the pane hosts, and the optional parent window is
        /// passed as a VARIANT.
        /// </summary>
        [DispId(1)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        CustomTaskPane CreateCTP([In][MarshalAs(UnmanagedType.BStr)] string CTPAxID, [In][MarshalAs(UnmanagedType.BStr)] string CTPTitle, [Optional][In][MarshalAs(UnmanagedType.Struct)] object CTPParentWindow);
    }

    [Guid("000C033E-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    [ComImport]
    public interface ICustomTaskPaneConsumer
    {
        /// <summary>
        /// The add-in implements this method. It is the only route in these declarations by which a
        /// factory arrives, so CreateCTP can be used only after this call.
        /// </summary>
        [DispId(1)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void CTPFactoryAvailable([In][MarshalAs(UnmanagedType.Interface)] ICTPFactory CTPFactoryInst);
    }

    /// <summary>
    /// Members take the implicit values 0 through 4, from Left to Floating, and these numbers cross
    /// to the host, so their order must not change.
    /// </summary>
    [TypeIdentifier("2df8d04c-5bfa-101b-bde5-00aa0044de52", "Microsoft.Office.Core.MsoCTPDockPosition")]
    public enum MsoCTPDockPosition
    {
        msoCTPDockPositionLeft,
        msoCTPDockPositionTop,
        msoCTPDockPositionRight,
        msoCTPDockPositionBottom,
        msoCTPDockPositionFloating
    }

    [Guid("000C0395-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    [ComImport]
    public interface IRibbonControl
    {
        [DispId(1)]
        string Id
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        /// <summary>
        /// Reserves one vtable slot, matching the skipped DispId 2, so that Tag keeps its slot.
        /// </summary>
        [SpecialName]
        void _VtblGap1_1();

        [DispId(3)]
        string Tag
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(3)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

    }

    [Guid("000C0396-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    [ComImport]
    public interface IRibbonExtensibility
    {
        /// <summary>
        /// Returns the ribbon XML markup for the given RibbonID, which the host loads as the
        /// add-in's custom ribbon.
        /// </summary>
        [DispId(1)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetCustomUI([In][MarshalAs(UnmanagedType.BStr)] string RibbonID);
    }

    [Guid("000C03A7-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    [ComImport]
    public interface IRibbonUI
    {
        [DispId(1)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Invalidate();

        /// <summary>
        /// Reserves two slots so that ActivateTab lands at the position the host expects.
        /// </summary>
        [SpecialName]
        void _VtblGap1_2();

        [DispId(4)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void ActivateTab([In][MarshalAs(UnmanagedType.BStr)] string ControlID);
    }

    /// <summary>
    /// An Office task pane as the factory returns it. The slots before Visible, Height and
    /// DockPositionRestrict are kept by gaps, so every member stays at its place in the vtable.
    /// </summary>
    [Guid("000C033B-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    [ComImport]
    public interface _CustomTaskPane
    {
        /// <summary>
        /// The number after the last underscore counts the reserved slots: one here and two in each
        /// later gap.
        /// </summary>
        [SpecialName]
        void _VtblGap1_3();

        bool Visible
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }

        /// <summary>
        /// Arrives as an IDispatch object for the control named in CreateCTP, so cast it to that
        /// control's type to use it.
        /// </summary>
        object ContentControl
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.IDispatch)]
            get;
        }

        [SpecialName]
        void _VtblGap2_2();

        int Width
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }

        MsoCTPDockPosition DockPosition
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }

        [SpecialName]
        void _VtblGap3_2();

        [MethodImpl(MethodImplOptions.InternalCall)]
        void Delete();
    }

    /// <summary>
    /// It has the same Guid as _CustomTaskPane and no members of its own, so it is the type
    /// CreateCTP returns while every call goes through the base interface.
    /// </summary>
    [Guid("000C033B-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    [ComImport]
    public interface CustomTaskPane : _CustomTaskPane
    {
    }

}
