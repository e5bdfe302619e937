using System.Runtime.Serialization;

namespace Galsarix.Ics.FileFormats
{
    public enum SalaryLineUnit
    {
        /// <summary>
        /// Hours and Days share the value 1, so converting a Days value to a name or serializing it
        /// may yield Hours.
        /// </summary>
        [EnumMember(Value = "")] Unknown = 0,
        [EnumMember(Value = "hours")] Hours = 1,
        [EnumMember(Value = "days")] Days = 1,
        [EnumMember(Value = "kilometers")] Kilometers = 2
    }
}
