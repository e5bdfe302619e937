/*
 * Checks an object against its data-annotation attributes and throws an Exception that lists every
 * failed rule as indented JSON, followed by the object itself.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using static System.Environment;
using Newtonsoft.Json;

namespace Galsarix.Ics.FileFormats
{
    public static class DataAnnotationsValidation
    {
        public static void Validate(object obj)
        {
            var context = new ValidationContext(obj, serviceProvider: null, items: null);
            var results = new List<ValidationResult>();
            // Passing true validates every attribute, not only Required ones.
            var isValid = Validator.TryValidateObject(obj, context, results, true);
            if (!isValid)
                throw new Exception($"Validation failed because of: {NewLine}{JsonConvert.SerializeObject(results, Formatting.Indented)}{NewLine}Validated object: {NewLine}{JsonConvert.SerializeObject(obj, Formatting.Indented)}");
        }
    }
}
