// Part of a stand-in for the EMR contract library (the contract between the Flash program and
// its EMR integration modules), written from its callers.
namespace Quaratro.EmrContract.Measurements
{
    /// <summary>
    /// A patient's gender.
    /// </summary>
    public enum Gender
    {
        Male,
        Female,
    }
}
