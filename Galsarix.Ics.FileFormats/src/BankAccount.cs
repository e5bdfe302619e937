/*
 * Holds a bank account's identifying fields and compares account numbers by their digits alone, so
 * spaces, dots and other separators do not affect a match.
 */
using System;
using System.Linq;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats
{
    [Serializable]
    public class BankAccount : IBankAccount
    {
        public string Owner { get; set; }
        public string Bank { get; set; }
        public string AccountNumber { get; set; }
        public string Iban { get; set; }
        public string Bic { get; set; }

        public static bool AccountNumberMatches(string accountNumber1, string accountNumber2)
        {
            // Returns false when either input is empty, or when the characters that char.IsNumber
            // keeps from either input are empty. Two numbers without digits therefore never match,
            // even if the texts are identical.
            if (accountNumber1.IsNullOrEmpty() || accountNumber2.IsNullOrEmpty()) return false;
            var digitsOnly1 = accountNumber1.Where(char.IsNumber).Implode();
            if (digitsOnly1.IsNullOrEmpty()) return false;
            var digitsOnly2 = accountNumber2.Where(char.IsNumber).Implode();
            if (digitsOnly2.IsNullOrEmpty()) return false;

            return string.Equals(digitsOnly1, digitsOnly2);
        }

        public override string ToString()
        {
            // Falls back to the account number alone when Bank is null or empty.
            return !string.IsNullOrEmpty(Bank) ? $"{Bank} {AccountNumber}" : AccountNumber;
        }
    }
}
