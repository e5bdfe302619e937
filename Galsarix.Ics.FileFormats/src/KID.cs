using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Globalization;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats
{

    // https://nets.eu/dk-da/nets-developer/Pages/FIK-KID-generator-for-checksum-calculation.aspx
    // https://nets.eu/dk-da/nets-developer/Documents/OCR%20Examples/Examples%20for%20OCR%20with%20MOD10.pdf
    // https://nets.eu/dk-da/nets-developer/Documents/OCR%20Examples/Examples%20for%20OCR%20with%20MOD11.pdf

    public static class Kid
    {
        static readonly Regex KidRegex = new Regex(@"(\{(?<code>\w+)(\:(?<chars>\d+))?\})|([^\{]+)", RegexOptions.Compiled);

        /// <summary>
        /// Controls what GenerateStandardKid does when the built KID fails both MOD10 and MOD11
        /// checks.
        /// </summary>
        public enum InvalidKidBehavior
        {
            ReturnNull = 0,
            ThrowException = 1,
            Allow = 2,
        }

        
        /// <summary>
        /// Denne burde ikke brukes. Tar ikke hensyn til faktiske lengder på feltene som
        /// ligger i KID (kundenummer + fakturanummer)
        /// 
        /// Debtornumber og invoicenumber må ha riktig lengde på forhånd
        /// </summary>
        public static string GenerateStandardKid(string firstNumber, int firstNumberLength, string secondNumber = null, int secondNumberLength = 0)
        {
            //  Nummerserie/kundenummer/Reskontronr/ArgresseNr - dette er et tilfeldig og unikt nummer hos deg som kreditor som løfter bort din unike betaling. 

            //  Faktura-/Fakturalinje-/Transaksjonsnr - number som avgir hvilken fakturalinje som skal oppdateres som betalt  Faktura-/Fakturalinje-/Transaksjonsnr - number som avgir hvilken fakturalinje som skal oppdateres som betalt 


            if (firstNumberLength > 0 && !firstNumber.IsNumber())
                return null;
            // A null firstNumber with a positive length fails here through IsNumber, while a null
            // secondNumber is allowed and becomes zeros.
            if (secondNumberLength > 0 && secondNumber != null && !secondNumber.IsNumber())
                return null;

            // Each part is left-padded with zeros and then cut to its length, so "123" with length
            // 5 gives "00123". A longer value keeps only its leftmost digits, so digits are lost
            // silently.
            var main = (firstNumber ?? "").Trim().PadLeft(firstNumberLength, '0').Substring(0, firstNumberLength) + (secondNumber ?? "").Trim().PadLeft(secondNumberLength, '0').Substring(0, secondNumberLength);

            // Always appends MOD10, e.g. "00123"+"0045" plus one Luhn digit.
            return main + Modulus10.GetLuhnCheckDigit(main);
        }


        /// <summary>
        /// Generate KID based on format
        /// C = Customer number (padded to {C:n} length, or the length of the supplied customerNumber if n is missing)
        /// I = Invoice number (padded to {I:n} digits, or the length of the supplied invoiceNumber if n is missing)
        /// M10 = Modulus 10 check
        /// M11 = Modulus 11 check
        /// Y = Year of invoice date
        /// </summary>
        public static string GenerateStandardKid(string kidFormat, string customerNumber, string invoiceNumber, DateTime? invoiceDate, bool trimleft = false, InvalidKidBehavior invalidKidBehavior = InvalidKidBehavior.ReturnNull, Dictionary<string, Func<int?, string>> customMacros = null)
        {
            if (string.IsNullOrEmpty(kidFormat))
                return null;

            invoiceNumber = (invoiceNumber ?? "").Trim();
            customerNumber = (customerNumber ?? "").Trim();

            var sb = new StringBuilder();
            // Tokens are either {CODE} or {CODE:n} fields, or literal runs without a brace.
            // Check-digit fields cover everything appended before them, literals included.
            foreach (Match m in KidRegex.Matches(kidFormat))
            {
                var code = m.Groups["code"];
                if (code.Success) // a field
                {
                    var x = m.Groups["chars"];
                    int? count = x.Success? int.Parse(x.Value) : new Nullable<int>();

                    var codeValue = code.Value.ToUpperInvariant();
                    if (codeValue == "C")
                    {
                        count = count ?? customerNumber.Length;
                        // Format "{C:5}{I:4}{M10}" with C=123 and I=45 gives "001230045" plus a
                        // check digit. Whether a too-long value is cut from the left or right
                        // depends on trimleft.
                        sb.Append(customerNumber.PadLeft(count.Value, '0').MaxLength(count.Value, trimleft));
                    }
                    else if (codeValue == "I")
                    {
                        count = count ?? invoiceNumber.Length;
                        sb.Append(invoiceNumber.PadLeft(count.Value, '0').MaxLength(count.Value, trimleft));
                    }
                    else if (codeValue == "M10")
                    {
                        // Check digits only cover what was appended before them, so they must come
                        // after the fields they protect.
                        sb.Append(Modulus10.GetLuhnCheckDigit(sb.ToString()));
                    }
                    else if (codeValue == "M11")
                    {
                        sb.Append(Modulus11.GetControlDigit(sb.ToString()));
                    }
                    else if (codeValue == "Y")
                    {
                        count = count ?? 4;
						// {Y:2} for 2024 gives "24". Without an invoice date the local current
						// year is used.
						var v = (invoiceDate ?? DateTime.Now).ToString("yyyy").PadLeft(count.Value, '0');
						sb.Append(v.Substring(v.Length - count.Value));
                    }
                    else 
                    {
                        // Unknown codes without a macro are dropped without any error.
                        if (customMacros != null && customMacros.ContainsKey(codeValue))
                            sb.Append(customMacros[codeValue](count));
                    }
                    
                }
                else
                {
                    sb.Append(m.Value); // just text
                }
            }

            var kid = sb.ToString();
            var failed = false;
            // Validation only looks at the final character, so a format whose check digit is not
            // last usually fails here.
            if (invalidKidBehavior != InvalidKidBehavior.Allow)
            {
                if (!IsValidControlDigit(kid))
                    failed = true;
            }

            if (!failed)
                return kid;

            switch(invalidKidBehavior)
            {
                case InvalidKidBehavior.ReturnNull: 
                    return null;
                case InvalidKidBehavior.ThrowException: 
                    // Throws with the failure message, so the break is never reached.
                    ValidateControlDigit(kid);
                    break; // never happens
            }

            // we should never come here
            throw new NotSupportedException("Invalid KID behavior " + invalidKidBehavior);
        }


        public static void Extract(string kid, string kidFormat, out string debtorNumber, out string invoiceNumber, bool trimLeadingZeros = true)
        {
            if (string.IsNullOrEmpty(kidFormat))
                throw new ArgumentNullException(nameof(kidFormat));

            debtorNumber = null;
            invoiceNumber = null;

            // empty kid is not supported when we had a format - i.e. callers cannot ask to skip a field
            if (string.IsNullOrEmpty(kid))
                return;

            var index = 0; // index into kid string
            var hasMatched = false;

            // Same pattern as KidRegex, so the tokenization matches generation.
            var regex = new Regex(@"(\{(?<code>\w+)(\:(?<chars>\d+))?\})|([^\{]+)");
            var kidMatches = regex.Matches(kidFormat);

            foreach (Match match in kidMatches)
            {
                var code = match.Groups["code"];
                if (code.Success) // a field
                {
                    var chars = match.Groups["chars"];
                    var count = chars.Success ? int.Parse(chars.Value, CultureInfo.InvariantCulture) : 0;
                    var codeValue = code.Value.ToUpperInvariant();
                    switch (codeValue)
                    {
                        case "C":
                            if (index + count <= kid.Length)
                            {
                                debtorNumber = kid.Substring(index, count);
                                if (trimLeadingZeros) debtorNumber = debtorNumber.TrimStart('0');
                            }
                            index += count;
                            break;

                        case "I":
                            if (index + count <= kid.Length)
                            {
                                invoiceNumber = kid.Substring(index, count);
                                if (trimLeadingZeros) invoiceNumber = invoiceNumber.TrimStart('0');
                            }
                            index += count;
                            break;

                        case "Y":
                            // Year digits are skipped, 4 by default as in generation.
                            index += chars.Success ? count : 4;
                            continue;

                        case "M10":
                            index += 1; // Only one val - the control check - the location of the control is defined (by the specification) to always be in the rightmost position of the customer number.
                            // Only a check field ending exactly at the end of the kid counts as a
                            // match; later tokens can reset this.
                            hasMatched = index == kid.Length;
                            break;

                        case "M11":
                            index += 1; // Only one val- 
                            hasMatched = index == kid.Length;
                            break;

                        default:
                            // Custom macros are not supported here and throw, so formats with
                            // macros cannot be extracted.
                            throw new Exception("Group " + code.Value + " unknown");
                    }
                }
                else // just text
                {
                    // The comparison is strict, so a literal at the very end of the kid is treated
                    // as a mismatch.
                    if (index + match.Value.Length < kid.Length && kid.Substring(index, match.Value.Length) == match.Value) // kludge - hack to avoid {C}BMENij{I} to interpret invoice number as bmien- and kid is longer than parsed
                        index += match.Value.Length;
                    else
                    {
                        hasMatched = false;
                        break;
                    }
                }

            }

            if (!hasMatched)
            {
                debtorNumber = null;
                invoiceNumber = null;
            }
        }

        public static void ValidateControlDigit(string kid)
        {

            if (!ValidateControlDigit(kid, out string errorMessage))
                throw new Exception(errorMessage);
        }

        static bool ValidateControlDigit(string kid, out string errorMessage)
        {
            // Null or empty counts as valid, so generation never rejects an empty result.
            if (string.IsNullOrEmpty(kid) || kid.Length == 0)
            {
                errorMessage = null;
                return true;
            }

            // A dash is allowed only in the final position, where MOD11 uses it as the control
            // character.
            if (kid.Take(kid.Length - 1).Any(c => c == '-'))
            {
                errorMessage = string.Format("Found a dash within the KID. Dash is only allowed as control digit: '{0}'", kid);
                return false;
            }

            if (kid.Any(c => !c.IsNumber() && c != '-'))
            {
                errorMessage = string.Format("Invalid characters in KID: '{0}'", kid);
                return false;
            }

            if (kid.Length < 2)
            {
                errorMessage = string.Format("'{0}' is not a number with control digit (too short)", kid);
                return false;
            }

            string numberWithoutControl = kid.Substring(0, kid.Length - 1);
            string controlPart = kid.Substring(kid.Length - 1);

            // Either algorithm is accepted, so a MOD10 KID passes even when MOD11 was intended.
            string luhnControl = Modulus10.GetLuhnCheckDigit(numberWithoutControl).ToString(); // Mod10
            if (luhnControl == controlPart)
            {
                errorMessage = null;
                return true;
            }

            string lv72Control = Modulus11.GetControlDigit(numberWithoutControl); // Mod11 luhn72
            if (lv72Control == controlPart)
            {
                errorMessage = null;
                return true;
            }

            errorMessage = string.Format("'{0}' does not have a valid control digit in either MOD10 ({1}) or MOD11 ({2})", kid, luhnControl, lv72Control);
            return false;
        }


        public static bool IsValidControlDigit(string kid)
        {
            return ValidateControlDigit(kid, out string _);
        }
    }

}
