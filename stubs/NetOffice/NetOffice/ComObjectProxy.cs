// Stand-in part of NetOffice's core assembly (see NetOffice.cs): the wrapper interfaces through
// which the Word invoice add-in (008) reaches the object behind a wrapper.
namespace NetOffice
{
    /// <summary>An Office object wrapper.</summary>
    public partial interface ICOMObject
    {
        /// <summary>The object the wrapper stands for.</summary>
        object UnderlyingObject { get; }
    }

    /// <summary>A wrapper around an Office object that late-bound calls can reach.</summary>
    public partial interface ICOMObjectProxy
    {
        object UnderlyingObject { get; }
    }

    public partial class COMObject : ICOMObject, ICOMObjectProxy
    {
        /// <summary>The stand-in objects are their own underlying objects unless a wrapper says otherwise.</summary>
        public virtual object UnderlyingObject => this;
    }
}
