using System;
using DG.Environment;

namespace DG.EA.BL
{
    /// <summary>
    ///     <para>This is the interface for the Company Object class, which is the base
    ///     class for all Client/Server-aware classes.  This class defines the base 
    ///     capabilities for objects that need access control.  All Client/Server-aware
    ///     classes should inherit from Company Object.</para>
    /// </summary>
    public interface CoObject
    {
        /// <summary>
        /// ID for this CoObject
        /// </summary>
        int ID { get; }

        /// <summary>
        /// Text Id for this CoObject
        /// </summary>
        string TextID { get; }

        /// <summary>
        /// Description for this CoObject
        /// </summary>
        string Description { get; }
    }

    /// <summary>
    /// Identifies which sales document type a confirmation setting belongs to: quote, order or
    /// invoice.
    /// </summary>
    public enum ConfirmationSettingParentType
    {
        SOQuote,
        SOOrder,
        SOInvoice
    }
}
