using System.Runtime.Serialization;

namespace Galsarix.Ics.FileFormats
{
    public enum SalaryLineUnit
    {
        /// <summary>
        /// Each unit has its own value, so Hours and Days can be told apart when converted to a name
        /// or serialized.
        /// </summary>
        [EnumMember(Value = "")] Unknown = 0,
        [EnumMember(Value = "hours")] Hours = 1,
        [EnumMember(Value = "days")] Days = 3,
        [EnumMember(Value = "kilometers")] Kilometers = 2
    }
}
