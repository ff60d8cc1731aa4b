// Stand-in for the SharpShell library (Explorer shell-extension servers), written from the calls in
// 005. There is no COM server or Explorer here: a host plays Explorer's part by setting
// SelectedItemPaths and calling QueryContextMenu, then clicks the returned items.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace SharpShell
{
    /// <summary>
    /// A server that Explorer initialises with the items the user selected.
    /// </summary>
    public abstract class ShellExtInitServer
    {
        public IEnumerable<string> SelectedItemPaths { get; set; }
    }
}

namespace SharpShell.SharpContextMenu
{
    public abstract class SharpContextMenu : ShellExtInitServer
    {
        protected abstract bool CanShowMenu();

        protected abstract ContextMenuStrip CreateMenu();

        /// <summary>
        /// What Explorer asks when it opens the context menu: the extension's menu, or null when
        /// it does not want to show one.
        /// </summary>
        public ContextMenuStrip QueryContextMenu()
        {
            return CanShowMenu() ? CreateMenu() : null;
        }
    }
}

namespace SharpShell.Attributes
{
    public enum AssociationType
    {
        AllFiles,
        Directory
    }

    /// <summary>
    /// Names the kinds of item a server is registered for.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class COMServerAssociationAttribute : Attribute
    {
        public COMServerAssociationAttribute(AssociationType associationType) { }
    }
}
