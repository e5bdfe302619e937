using System;
using System.Reflection;

namespace Galsarix.Ics.FileFormats
{
    /// <summary>
    /// Marks a file reader or writer with the kind of file it handles; the reader factories accept
    /// only types that carry it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class FileFormatTypeAttribute : Attribute
    {
        public FileFormatTypeAttribute(FileFormatType fileFormatType)
        {
            FileFormatType = fileFormatType;
        }

        public FileFormatType FileFormatType { get; }
    }

    public static class FileFormatTypeExtensions
    {
        /// <summary>
        /// The type's FileFormatType attribute value, or NotSpecified when it has none.
        /// </summary>
        public static FileFormatType GetFileFormatType(this Type type) =>
            type.GetCustomAttribute<FileFormatTypeAttribute>(true)?.FileFormatType ?? FileFormatType.NotSpecified;
    }
}
