// Part of a stand-in for the EMR contract library (the contract between the Flash program and
// its EMR integration modules), written from its callers.
namespace Quaratro.EmrContract.Measurements
{
    /// <summary>
    /// A measured quantity that can be shown in a unit of its kind.
    /// </summary>
    public interface IQuantity
    {
        /// <summary>
        /// The quantity as the unit text box shows it in <paramref name="unit"/>, with
        /// <paramref name="decimalSeparator"/> as the decimal mark. <typeparamref name="TUnit"/>
        /// must be the unit enum of the quantity's kind, otherwise an ArgumentException is thrown.
        /// </summary>
        string ToString<TUnit>(string decimalSeparator, TUnit unit);
    }
}
