namespace PrinoTec.Shared.Managers.Abstractions.Interfaces.OnlineStore
{
    /// <summary>
    /// These are read-only license flags. HasOrderCancelling can be false while HasOrderTracking is
    /// true, so check each flag on its own rather than inferring one from the other.
    /// </summary>
    public interface ILicenseOptionsManager
    {
        /// <summary>
        /// Controls if the app has an online store application that is integrated with QualaTorSystem. 
        /// If false then this places the selection of the customer also in the order (but selection is optional anyways).
        /// </summary>
        bool HasCustomersIntegration { get; }

        /// <summary>
        /// Controls if the orders can be tracked or not. Also used to control tracking menu item display in app.
        /// If false specifically then then tracked order cannot be order for price, items, quantities, or total amount anymore, 
        /// but the orders can still be tracked always if true.
        /// </summary>
        bool HasOrderTracking { get; }

        /// <summary>
        /// Controls if the order can be cancelled or not. Also used to control cancelled status menu item display in app.
        /// Can be false specifically when HasOrderTracking is true on older License-Codes.
        /// If false then order set cancelled cannot be ordered, and vice versa.
        /// </summary>
        bool HasOrderCancelling { get; }
    }
}
