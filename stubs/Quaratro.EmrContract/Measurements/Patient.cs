// Part of a stand-in for the EMR contract library (the contract between the Flash program and
// its EMR integration modules), written from its callers.
using System;
using System.Globalization;

namespace Quaratro.EmrContract.Measurements
{
    /// <summary>
    /// The patient a measurement belongs to. Every field may be unknown.
    /// </summary>
    public class Patient
    {
        public string FirstName { get; set; }

        public string Surname { get; set; }

        public string Id { get; set; }

        public DateTime? DateOfBirth { get; set; }

        public Gender? Gender { get; set; }

        /// <summary>
        /// A one-line summary, for example
        /// "Id: 42, Name: Doe, John, Date of birth: 1970-01-31, Gender: Male".
        /// </summary>
        public override string ToString()
        {
            string name;
            bool hasSurname = !string.IsNullOrWhiteSpace(Surname);
            bool hasFirstName = !string.IsNullOrWhiteSpace(FirstName);
            if (hasSurname && hasFirstName)
            {
                name = Surname + ", " + FirstName;
            }
            else if (hasSurname)
            {
                name = Surname;
            }
            else if (hasFirstName)
            {
                name = FirstName;
            }
            else
            {
                name = Unknown;
            }

            return string.Format(
                CultureInfo.InvariantCulture,
                "Id: {0}, Name: {1}, Date of birth: {2}, Gender: {3}",
                string.IsNullOrWhiteSpace(Id) ? Unknown : Id,
                name,
                DateOfBirth.HasValue ? DateOfBirth.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : Unknown,
                Gender.HasValue ? Gender.Value.ToString() : Unknown);
        }

        private const string Unknown = "-";
    }
}
