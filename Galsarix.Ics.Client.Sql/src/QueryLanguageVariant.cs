/*
 * Lists four query language variants: SQL, PGSQL, PLSQL and MySQL.
 */
namespace Galsarix.Ics.Client.Sql
{
    public enum QueryLanguageVariant { SQL, PGSQL, PLSQL, MySQL }
} 
